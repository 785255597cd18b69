using System;
using System.Collections.Generic;
using SPACommon;

namespace Tasks
{
    /// <summary>
    /// Lets the user add projects through the first enabled task provider that loads.
    /// </summary>
    public class ProjectPlatformHelper
    {
        public ITaskProvider TaskProvider { get; private set; }

        public bool HadError { get; private set; }

        public Exception LastError { get; private set; }

        public List<ProjectItemData> AddProjects(List<string> enabledProviderIds)
        {
            throw new NotImplementedException("#4");
        }
    }
}
