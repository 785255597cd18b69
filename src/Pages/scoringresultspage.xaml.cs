using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using SPACommon.Objects;
using System.Collections.Generic;

using System.Windows.Markup;
using SPAInternal;
using System.Resources;
using SPAInternal.Reports;
using System.Linq;
using SPACommon;
using BelrovelTrainingLibrary;

namespace SPA.Pages
{
    public partial class ScoringResultsPage : MasterPage
    {
        /// <summary>
        /// Controls are keyed by Uid, so each scoring control needs its own Uid; two controls with
        /// the same Uid count as one.
        /// </summary>
        private Dictionary<string, UserControl> addedControls = new Dictionary<string, UserControl>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScoringResultsPage"/> class.
        /// </summary>
        public ScoringResultsPage()
        {
            InitializeComponent();
            this.PageID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets the <see cref="Page"/> title.
        /// </summary>
        public override string PageTitle
        {
            get
            {
                return "Scoring Results Page";
            }
            // The title is fixed and assigned values are ignored.
            set
            {
            }
        }

        /// <summary>
        /// Gets whether the <see cref="Page"/> can print.
        /// </summary>
        public override bool CanPrint
        {
            get
            {
                return this.ChildControlCanPrint();
            }
        }

        /// <summary>
        /// Cleans up resources associated with this page.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Collapsed controls stay in the dictionary, so every control ever added is disposed
            // here, not only the visible one.
            foreach (UserControl child in this.addedControls.Values)
            {
                if (child is IDisposable)
                { 
                    (child as IDisposable).Dispose();
                }
            }
        }

        /// <summary>
        /// Print the current page.
        /// </summary>
        public override void Print()
        {
            if (this.ChildControlCanPrint())
            {
                IOutputHost outputHost = this.GetOutputHost();

                if (outputHost != null)
                    outputHost.Print();
            }
        }

        /// <summary>
        /// Adds the scoring control.
        /// </summary>
        /// <param name="control">The control.</param>
        public void AddScoringControl(UserControl control)
        {
            // An element can have only one parent, so adding it to ResultsControl while another
            // panel still holds it would throw InvalidOperationException.
            Panel parent = control.Parent as Panel;
            // remove it from existing parent
            if ((parent != null) && (parent != this.ResultsControl))
            {
                parent.Children.Remove(control);
            }
            // Is this control already in our added list? if not add it to the list
            // and to the results control
            if (!this.addedControls.ContainsKey(control.Uid))
            {
                this.addedControls.Add(control.Uid, control);
                this.ResultsControl.Children.Add(control);
            }
            else
            { // this control was added, re-add the stored control to the results control
                // Removing and re-adding moves the stored control to the end of Children. In this
                // DockPanel with LastChildFill, the last child fills the remaining space.
                this.ResultsControl.Children.Remove(this.addedControls[control.Uid]);
                this.ResultsControl.Children.Add(this.addedControls[control.Uid]);
            }
            // hide all of the controls except the one we want to display
            foreach (UserControl resultsControl in this.addedControls.Values)
            {
                // Every stored control is collapsed before the requested one is shown, so only one
                // result is visible at a time.
                resultsControl.Visibility = Visibility.Collapsed;
            }

            // show the control we are displaying
            control.Visibility = Visibility.Visible;
            control.Focus();
        }

        /// <summary>
        /// Gets the output host.
        /// </summary>
        /// <returns>A reference to the IOutputHost.</returns>
        private IOutputHost GetOutputHost()
        {
            IOutputHost outputHost = null;

            // AddScoringControl moves the control on show to the end, so the last child is checked.
            if (this.ResultsControl.Children.Count > 0)
                outputHost = this.ResultsControl.Children[this.ResultsControl.Children.Count - 1] as IOutputHost;

            return outputHost;
        }

        /// <summary>
        /// Determines whether the child control can print.
        /// </summary>
        /// <returns>True if the child control can print; otherwise false.</returns>
        private bool ChildControlCanPrint()
        {
            bool canPrint = false;

            IOutputHost outputHost = this.GetOutputHost();

            if (outputHost != null)
                canPrint = outputHost.CanPrint;

            return canPrint;
        }
    }
}
