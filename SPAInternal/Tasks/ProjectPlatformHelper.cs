using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using SPACommon;
using SPAInternal.Objects;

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

        /// <summary>
        /// The project files the user chooses, through the first enabled provider that loads;
        /// null when none loads (HadError, LastError) and empty when the user cancels.
        /// </summary>
        public List<ProjectItemData> AddProjects(List<string> enabledProviderIds)
        {
            HadError = false;
            LastError = null;
            try
            {
                TaskProvider = enabledProviderIds.Select(id => TaskProviderPluginManager.Instance.GetTaskProviderById(id)).FirstOrDefault(p => p != null);
            }
            catch (Exception ex)
            {
                LastError = ex;
            }
            if (TaskProvider == null)
            {
                HadError = true;
                LastError = new InvalidOperationException("No enabled project management platform could be loaded.", LastError);
                return null;
            }

            return ChooseFiles().Select(f => new ProjectItemData { Name = System.IO.Path.GetFileName(f), ProjectData = f }).ToList();
        }

        /// <summary>
        /// The project files the user chooses; none when cancelled. Kept apart so that the dialog
        /// type is only loaded when it is shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] ChooseFiles()
        {
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "Microsoft Project XML (*.xml)|*.xml", Title = "Add Projects" };
            return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
        }
    }
}
