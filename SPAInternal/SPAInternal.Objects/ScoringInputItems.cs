using System.Collections.Generic;
using SPACommon;
using SPACommon.Objects;
using SPAInternal.Objects;

namespace SPAInternal.Objects
{
  /// <summary>
  /// Plain holder; every property starts null until a caller assigns it.
  /// </summary>
  public class ScoringInputItems
  {
    public List<IBelrovelTask> Tasks { get; set; }
    /// <summary>
    /// Keyed by project; each list holds tasks extracted from that project.
    /// </summary>
    public Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> ExtractedTasksByProject { get; set; }
    public Dictionary<string, ProjectInformation> ProjectInfo { get; set; }
    public List<ReportSetItem> ReportItems { get; set; }
    public List<Criteria> CriteriaList { get; set; }
    /// <summary>
    /// The custom filters criteria may name; null means the saved ones.
    /// </summary>
    public List<FilterItem> SPAFilters { get; set; }
    public bool JustificationEnabled { get; set; }
  }
}
