/*
 * Keeps a lock-protected list of weak references to MasterPage instances so pages can be found
 * again by PageID without being kept alive by this list. The indexer and Add both take the lock
 * and prune collected entries before searching. As a result, the list shrinks as the garbage
 * collector reclaims pages.
 */
namespace SPA.App_Code {
  using System.Collections.Generic;
  using System;
  using System.Linq;
  using SPA.Pages;

  public class WeakReferenceJournal {

    private object _syncLock = new object();
    private List<WeakReference> _journalHistory = new List<WeakReference>();

    public WeakReferenceJournal() {
    }

    public MasterPage this[string pageID] {
      get {
        lock (_syncLock) {
          PruneList();
          MasterPage result = GetInternal(pageID);
          return result;
        }
      }
    }

    public void Add(MasterPage page) {
      lock (_syncLock) {
        PruneList();
        // If a live entry already has the same PageID (ordinal comparison), the new page is not
        // added, so the instance that was added first keeps being the one returned for that ID.
        if (!ContainsInternal(page)) {
          WeakReference journalItem = new WeakReference(page);
          _journalHistory.Add(journalItem);
        }
      }
    }

    private bool ContainsInternal(MasterPage page) {
      bool result = _journalHistory.Exists(
        delegate(WeakReference p) {
          // Target is read once into a local because a page can be collected after pruning; a
          // collected entry gives null and is skipped.
          MasterPage target = p != null ? p.Target as MasterPage : null;
          return target != null && String.Equals(target.PageID, page.PageID, StringComparison.Ordinal);
        }
      );
      return result;
    }

    private MasterPage GetInternal(string pageID) {
      MasterPage result = (from j in _journalHistory
                           let target = j != null ? j.Target as MasterPage : null
                           where target != null && 
                                 String.Equals(target.PageID, pageID, StringComparison.Ordinal)
                           select target).SingleOrDefault();
      return result;
    }

    private void PruneList() {
      List<WeakReference> list = new List<WeakReference>();
      foreach (WeakReference journalItem in _journalHistory) {
        if (journalItem != null)
          if (journalItem.IsAlive)
            list.Add(journalItem);
      }
      _journalHistory = list;
    }
  
  }
}
