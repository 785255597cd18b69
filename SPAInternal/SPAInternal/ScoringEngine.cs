using System;
using System.Collections.Generic;
using SPACommon;
using SPAInternal.Objects;

namespace SPAInternal
{
    /// <summary>
    /// Scores every criterion of a run for every extracted project.
    /// </summary>
    public class ScoringEngine
    {
        private readonly BackgroundWorkerEx worker;

        public ScoringEngine(BackgroundWorkerEx worker)
        {
            this.worker = worker;
            Tasks = new List<IBelrovelTask>();
            Scores = new Dictionary<ExtractedTaskInformation, Dictionary<string, Score>>();
            LastError = "";
        }

        public bool IsJustificationEnabled { get; set; }

        public bool HadError { get; private set; }

        public string LastError { get; private set; }

        /// <summary>
        /// Every scored task of every project.
        /// </summary>
        public List<IBelrovelTask> Tasks { get; private set; }

        /// <summary>
        /// The scores by project, then by criterion FilterId.
        /// </summary>
        public Dictionary<ExtractedTaskInformation, Dictionary<string, Score>> Scores { get; private set; }

        public Dictionary<ExtractedTaskInformation, List<Score>> ScoresByProject
        {
            get
            {
                Dictionary<ExtractedTaskInformation, List<Score>> byProject = new Dictionary<ExtractedTaskInformation, List<Score>>();
                foreach (KeyValuePair<ExtractedTaskInformation, Dictionary<string, Score>> pair in Scores)
                {
                    byProject.Add(pair.Key, new List<Score>(pair.Value.Values));
                }
                return byProject;
            }
        }

        public bool PerformScore(ScoringInputItems inputs)
        {
            throw new NotImplementedException("#5");
        }
    }
}
