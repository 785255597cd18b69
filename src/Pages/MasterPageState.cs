/*
 * Stores a page's set item under a journal name so WPF navigation history can return to it. When a
 * back or forward step replays the entry onto a MasterPage, that page's SetItem is set from it.
 */
using System;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;
using SPAInternal.Objects;
using SPAInternal;

namespace SPA.Pages
{
    [Serializable]
    public class MasterPageState : CustomContentState
    {
        private string _journalEntry;

        public TreeSetItem TreeSetItem { get; set; }

        public SetBase SetItem { get; set; }

        public override string JournalEntryName
		{
            get { return _journalEntry; }
		}

        public MasterPageState(SetBase setItem, string journalEntry)
        {
            this.SetItem = setItem;
            _journalEntry = journalEntry;
        }

        /// <summary>
        /// Stores only the tree item, so SetItem stays null and Replay assigns that null.
        /// </summary>
        public MasterPageState(TreeSetItem treeSetItem, string journalEntry)
        {
            this.TreeSetItem = treeSetItem;
            _journalEntry = journalEntry;
        }

        public override void Replay(NavigationService navigationService, NavigationMode mode)
        {
            MasterPage masterPage = navigationService.Content as MasterPage;
            if (masterPage != null)
            {
                masterPage.SetItem = this.SetItem;
            }
        }        
    }
}
