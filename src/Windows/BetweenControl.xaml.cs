/*
 * Pairs criteria inputs with a left and a right text box. Loading copies each input's name and
 * value into a label and a box, and UpdateInputs writes the typed text back into Inputs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SPACommon;

namespace SPA.Windows
{
	/// <summary>
	/// Interaction logic for BetweenControl.xaml
	/// </summary>
	public partial class BetweenControl : UserControl
    {
	    public List<CriteriaInput> Inputs { get; set; }

		public BetweenControl()
		{
			InitializeComponent();
		}

		public void UpdateInputs()
		{
			var isLeft = true;
			if (Inputs != null && Inputs.Count > 0)
			{

				foreach (var input in Inputs)
				{
					if (input.InputType == CriteriaInputType.Information)
					{
						continue;
					}
					// isLeft flips only once, so the first non-Information input gets the left box
					// and every later one gets the right box. For example, with three inputs, the
					// second and third both receive the right text, and Information inputs never
					// get a box.
					if (isLeft)
					{
						input.InputValue = textBoxLeftValue.Text;
						isLeft = !isLeft;
					}
					else
					{
						input.InputValue = textBoxRightValue.Text;
					}

				}
			}

		}


	    private void UserControl_Loaded(object sender, RoutedEventArgs e)
	    {
			// Uses the same left-then-right pairing as UpdateInputs, so each input later reads
			// from the box it was shown in.
			var isLeft = true;
		    if (Inputs != null && Inputs.Count > 0)
		    {
				
				foreach (var input in Inputs)
				{
					if (input.InputType == CriteriaInputType.Information)
					{
						continue;
					}
					if (isLeft)
					{
						textBlockLeftLabel.Text = input.InputName;
						textBoxLeftValue.Text = input.InputValue.ToString();
						isLeft = !isLeft;
					}
					else
					{
						textBlockRightLabel.Text = input.InputName;
						textBoxRightValue.Text = input.InputValue.ToString();
					}
				}
		    }
	    }
    }
}
