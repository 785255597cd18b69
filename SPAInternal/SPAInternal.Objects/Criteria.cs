/*
 * Exposes criteria plug-ins under stable property names for listing, plus a plain grading-value
 * struct and an error event payload. SPACriteriaWrapper holds no data of its own and forwards each
 * read to the plug-in.
 */
using System;
using SPACommon;

namespace SPAInternal.Objects
{
    /// <summary>
    /// A criteria plug-in as the criteria manager lists it.
    /// </summary>
    public class SPACriteriaWrapper
    {
        public SPACriteriaWrapper(ISPACriteria criteria)
        {
            SPACriteria = criteria;
        }

        public ISPACriteria SPACriteria { get; private set; }

        public string id
        {
            // Each read calls the plug-in again; nothing is cached, so the values track whatever
            // the plug-in returns at that moment.
            get { return SPACriteria.id(); }
        }

        public string CriteriaName
        {
            get { return SPACriteria.CriteriaName(); }
        }

        public string Description
        {
            get { return SPACriteria.Description(); }
        }

        public bool HasInputs
        {
            get { return SPACriteria.HasInputs(); }
        }

        /// <summary>
        /// Lists that display items through ToString show the criterion's name.
        /// </summary>
        public override string ToString()
        {
            return CriteriaName;
        }
    }

    /// <summary>
    /// The grading being edited in the criteria manager.
    /// </summary>
    public struct GradingValues
    {
        public double LeftValue;

        public double MiddleValue;

        public double RightValue;

        public GradingType GradingType;

        public int ScoreColorCount;

        public ScoreType ScoreType;
    }

    public class ErrorEventArgs : EventArgs
    {
        public string ErrorMessage { get; set; }

        public Exception Exception { get; set; }
    }
}
