using System.Collections.Generic;
using SPACommon;
using SPACommon.Objects;
using SPAInternal.Objects;

namespace SPA.Pages
{
  /// <summary>
  /// Plain holder; every property starts null until a caller assigns it.
  /// </summary>
  public class ScoringInputItems
  {
    public List<IBelrovelTask> Tasks { get; set; }
    /// <summary>
    /// Keyed by project name string; each list holds tasks extracted from that project.
    /// </summary>
    public Dictionary<string, List<IBelrovelTask>> ExtractedTasksByProject { get; set; }
    public List<ReportSetItem> ReportItems { get; set; }
    public List<Criteria> CriteriaList { get; set; }
  }
}
