/*
 * Dialog that builds one editor row per criteria input when it loads and writes the edited values
 * back into those same input objects when OK is pressed. Window_Loaded fetches custom field
 * definitions from the task provider, then walks the inputs in order. Each plain input goes to
 * AddInput, and each run of consecutive sub-typed inputs goes to HandleSubType as one group. Every
 * editor is placed in gridCriteriaParameters with its Tag set to the CriteriaInput, or the group
 * list, that it edits, and ButtonOK_Click uses those Tags to find which input each control belongs
 * to. The list and its items are the objects the caller passed in, so changes land in the caller's
 * objects directly.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SPACommon;
using SPAInternal;
using DateTimePicker = ActiproSoftware.Windows.Controls.Calendar.DateTimePicker;

namespace SPA.Windows
{
    public partial class CriteriaSettingsWindow : Window
    {
        /// <summary>
        /// The caller's list, held by reference; ButtonOK_Click overwrites InputValue and FieldDef
        /// on its items in place.
        /// </summary>
        private System.Collections.Generic.List<SPACommon.CriteriaInput> inputs;
        private ITaskProvider taskProvider;
        /// <summary>
        /// Custom field definitions from the task provider, set in Window_Loaded and offered in
        /// every CustomField combo box. AddInput needs this to be set before any CustomField input
        /// is added.
        /// </summary>
        private System.Collections.Generic.List<SPACommon.CriteriaFieldDefinition> fields;
        /// <summary>
        /// Index of the next free grid row. AddInput and HandleSubType each add one RowDefinition
        /// and then advance this, so it matches the number of rows they have created.
        /// </summary>
        private int rowCount;
        /// <summary>
        /// The six comparison operators offered by every operator combo box, shared as one
        /// ItemsSource.
        /// </summary>
        private ObservableCollection<CriteriaOperator> operatorList;

        /// <summary>
        /// The same list object the constructor received, so after a true DialogResult it holds the
        /// values written by ButtonOK_Click.
        /// </summary>
        public System.Collections.Generic.List<SPACommon.CriteriaInput> Inputs
        {
            get { return this.inputs; }
        }

        /// <summary>
        /// taskProvider may be null; Window_Loaded then shows an error and closes the dialog
        /// instead of building rows.
        /// </summary>
        public CriteriaSettingsWindow(System.Collections.Generic.List<SPACommon.CriteriaInput> inputs, ITaskProvider taskProvider)
        {
            // The operator list is filled before InitializeComponent, so it is ready when
            // Window_Loaded builds any operator box.
            this.operatorList = new ObservableCollection<CriteriaOperator>();
            this.operatorList.Add(new CriteriaOperator(SPACommon.CriteriaOperatorType.Equals, "="));
            this.operatorList.Add(new CriteriaOperator(SPACommon.CriteriaOperatorType.GreaterThan, ">"));
            this.operatorList.Add(new CriteriaOperator(SPACommon.CriteriaOperatorType.GreaterThanOrEqualTo, ">="));
            this.operatorList.Add(new CriteriaOperator(SPACommon.CriteriaOperatorType.LessThan, "<"));
            this.operatorList.Add(new CriteriaOperator(SPACommon.CriteriaOperatorType.LessThanOrEqualTo, "<="));
            this.operatorList.Add(new CriteriaOperator(SPACommon.CriteriaOperatorType.NotEquals, "<>"));
            this.inputs = inputs;
            this.taskProvider = taskProvider;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Column 0 holds labels at a fixed width of 150; column 1 sizes itself to its widest
            // editor.
            ColumnDefinition labelColumn = new ColumnDefinition();
            ColumnDefinition editorColumn = new ColumnDefinition();
            labelColumn.Width = new GridLength(150.0);
            editorColumn.Width = new GridLength(0.0, GridUnitType.Auto);
            this.gridCriteriaParameters.Margin = new Thickness(5.0);
            this.gridCriteriaParameters.ColumnDefinitions.Add(labelColumn);
            this.gridCriteriaParameters.ColumnDefinitions.Add(editorColumn);
            // Custom fields must be loaded before the rows are built, because CustomField rows
            // bind to this list.
            if (this.taskProvider != null)
            {
                this.fields = this.taskProvider.GetCustomFields();
            }
            else
            {
                App.ShowErrorBox("No projects are configured in the Projects tree.  Please add at least one project so that the Analyzer may load custom fields.");
                // The close is queued on the dispatcher instead of being done inside the Loaded
                // handler, so it runs after this handler returns. Setting DialogResult to false
                // reports a cancel to the caller of ShowDialog.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                    base.DialogResult = false;
                    base.Close();
                });
                return;
            }
            // Consecutive inputs whose SubType is not None are gathered into one group that
            // becomes a single control. Example: inputs A(None), B(Between), C(Between), D(None)
            // give a row for A, one BetweenControl for [B, C], then a row for D.
            System.Collections.Generic.List<SPACommon.CriteriaInput> group = new System.Collections.Generic.List<SPACommon.CriteriaInput>();
            bool collectingGroup = false;
            using (System.Collections.Generic.List<SPACommon.CriteriaInput>.Enumerator enumerator = this.inputs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SPACommon.CriteriaInput item = enumerator.Current;
                    if (item.SubType != SPACommon.CriteriaSubType.None)
                    {
                        if (!collectingGroup)
                        {
                            collectingGroup = true;
                        }
                        group.Add(item);
                        continue;
                    }
                    // A plain input ends any open group. The group is emitted first so the rows
                    // keep the same order as the inputs.
                    if (collectingGroup)
                    {
                        this.HandleSubType(group);
                        // A fresh list is needed because HandleSubType has handed the old one to
                        // the BetweenControl as its Inputs and Tag.
                        group = new System.Collections.Generic.List<SPACommon.CriteriaInput>();
                        collectingGroup = false;
                    }
                    this.AddInput(item);
                }
            }
            // A group that runs to the end of the list has no plain input after it to close it, so
            // it is emitted here.
            if (collectingGroup)
            {
                this.HandleSubType(group);
            }
            // Rows were added after the window's first layout, so layout is forced again to size
            // the window to the new content.
            this.gridCriteriaParameters.InvalidateArrange();
            this.gridCriteriaParameters.UpdateLayout();
            base.InvalidateArrange();
            base.UpdateLayout();
        }

        /// <summary>
        /// Only the SubType of the first input decides the control, so a mixed run is treated as
        /// whatever its first member is. A group whose first SubType is not Between adds no row and
        /// leaves rowCount unchanged.
        /// </summary>
        private void HandleSubType(System.Collections.Generic.List<SPACommon.CriteriaInput> inputs)
        {
            if (inputs[0].SubType == SPACommon.CriteriaSubType.Between)
            {
                BetweenControl betweenControl = new BetweenControl();
                betweenControl.Inputs = inputs;
                // The Tag holds the list rather than a single input. This is how ButtonOK_Click
                // tells this control apart and calls UpdateInputs on it instead of reading a value
                // from it.
                betweenControl.Tag = inputs;
                this.gridCriteriaParameters.RowDefinitions.Add(new RowDefinition());
                betweenControl.Margin = new Thickness(5.0);
                Grid.SetRow(betweenControl, this.rowCount);
                Grid.SetColumn(betweenControl, 0);
                // Spans both columns because this control has no separate label.
                Grid.SetColumnSpan(betweenControl, 2);
                this.gridCriteriaParameters.Children.Add(betweenControl);
                this.rowCount++;
            }
        }

        /// <summary>
        /// Adds one grid row with a label in column 0 and an editor in column 1, chosen by
        /// InputType. The editor's Tag is set to the input so ButtonOK_Click can map the control
        /// back to it.
        /// </summary>
        private void AddInput(SPACommon.CriteriaInput input)
        {
            TextBlock label = new TextBlock();
            label.Text = input.InputName + ":";
            label.Visibility = Visibility.Visible;
            this.gridCriteriaParameters.RowDefinitions.Add(new RowDefinition());
            Thickness thickness = new Thickness(5.0);
            // Check boxes get no label, because their own content already shows InputName.
            if (input.InputType != SPACommon.CriteriaInputType.CheckBox)
            {
                label.Margin = thickness;
                Grid.SetRow(label, this.rowCount);
                Grid.SetColumn(label, 0);
                this.gridCriteriaParameters.Children.Add(label);
            }
            switch (input.InputType)
            {
                // Any input type without its own case, including StandardText, Numeric and
                // Integer, is edited as plain text. ButtonOK_Click parses Numeric and Integer text
                // later.
                default:
                {
                    TextBox textBox = new TextBox();
                    textBox.Tag = input;
                    if (input.InputValue != null)
                    {
                        textBox.Text = input.InputValue.ToString();
                    }
                    Grid.SetRow(textBox, this.rowCount);
                    Grid.SetColumn(textBox, 1);
                    textBox.Margin = thickness;
                    this.gridCriteriaParameters.Children.Add(textBox);
                    break;
                }
                case SPACommon.CriteriaInputType.Date:
                {
                    DateTimePicker picker = new DateTimePicker();
                    picker.Tag = input;
                    // A null or empty stored value starts the picker at today's date; otherwise
                    // the value is converted to a DateTime.
                    if ((input.InputValue != null) && (input.InputValue.ToString().Length > 0))
                    {
                        picker.Value = Convert.ToDateTime(input.InputValue);
                    }
                    else
                    {
                        picker.Value = DateTime.Today;
                    }
                    Grid.SetRow(picker, this.rowCount);
                    Grid.SetColumn(picker, 1);
                    picker.Margin = thickness;
                    this.gridCriteriaParameters.Children.Add(picker);
                    break;
                }
                case SPACommon.CriteriaInputType.CheckBox:
                {
                    CheckBox checkBox = new CheckBox();
                    checkBox.Content = input.InputName;
                    checkBox.Tag = input;
                    checkBox.Width += 50.0;
                    // With no stored value, IsChecked keeps its default.
                    if ((input.InputValue != null) && (input.InputValue.ToString().Length > 0))
                    {
                        checkBox.IsChecked = Convert.ToBoolean(input.InputValue);
                    }
                    Grid.SetRow(checkBox, this.rowCount);
                    Grid.SetColumn(checkBox, 1);
                    checkBox.Margin = thickness;
                    this.gridCriteriaParameters.Children.Add(checkBox);
                    break;
                }
                case SPACommon.CriteriaInputType.CriteriaOperatorBox:
                {
                    ComboBox operatorBox = new ComboBox();
                    operatorBox.Tag = input;
                    // The box shows CriteriaOperatorText and selects by OperatorType, so its
                    // SelectedValue is a CriteriaOperatorType. A stored value must unbox to that
                    // type to be preselected.
                    operatorBox.ItemsSource = this.operatorList;
                    operatorBox.DisplayMemberPath = "CriteriaOperatorText";
                    operatorBox.SelectedValuePath = "OperatorType";
                    if ((input.InputValue != null) && (input.InputValue.ToString().Length > 0))
                    {
                        operatorBox.SelectedValue = (SPACommon.CriteriaOperatorType) input.InputValue;
                    }
                    Grid.SetRow(operatorBox, this.rowCount);
                    Grid.SetColumn(operatorBox, 1);
                    operatorBox.Margin = thickness;
                    this.gridCriteriaParameters.Children.Add(operatorBox);
                    break;
                }
                case SPACommon.CriteriaInputType.CustomField:
                {
                    // If the input has no field definition yet, one is derived from the input and
                    // stored back on it. ButtonOK_Click can then update FieldDef.Name and
                    // FieldType on that same object.
                    SPACommon.CriteriaFieldDefinition fieldDef = input.FieldDef;
                    if (fieldDef == null)
                    {
                        fieldDef = SPACommon.CriteriaUtils.GetFieldDefinition(input);
                    }
                    ComboBox fieldBox = new ComboBox();
                    input.FieldDef = fieldDef;
                    fieldBox.Tag = input;
                    fieldBox.ItemsSource = this.fields.ToObservableCollection<SPACommon.CriteriaFieldDefinition>();
                    fieldBox.DisplayMemberPath = "Name";
                    // Display and selection both use Name, so SelectedValue is the field's name
                    // string, and the preselection matches the field with the same name. fieldDef
                    // has to be non-null here because its Name is read.
                    fieldBox.SelectedValuePath = "Name";
                    fieldBox.SelectedValue = fieldDef.Name;
                    Grid.SetRow(fieldBox, this.rowCount);
                    Grid.SetColumn(fieldBox, 1);
                    fieldBox.Margin = thickness;
                    this.gridCriteriaParameters.Children.Add(fieldBox);
                    break;
                }
            }
            // Advanced after every case so the next input starts on a new row.
            this.rowCount++;
        }

        /// <summary>
        /// Copies each editor's value back into its CriteriaInput and collects one message line per
        /// invalid value. The dialog closes with true only if no message was collected.
        /// </summary>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            bool hasErrors = false;
            string errorText = "";
            foreach (UIElement element in this.gridCriteriaParameters.Children)
            {
                // Labels are TextBlocks, which are not Controls, so only editors and
                // BetweenControls are considered here.
                if (element is Control)
                {
                    Control control = element as Control;
                    if (control.Tag != null)
                    {
                        // Each tagged control is compared against every input in the list to find
                        // the one it was built for.
                        foreach (SPACommon.CriteriaInput input in this.inputs)
                        {
                            SPACommon.CriteriaInput tag = control.Tag as SPACommon.CriteriaInput;
                            System.Collections.Generic.List<SPACommon.CriteriaInput> groupTag = control.Tag as System.Collections.Generic.List<SPACommon.CriteriaInput>;
                            // Matches the control with the input object it was built from. Group
                            // tags fail the first cast and skip this block.
                            if ((tag != null) && (tag == input))
                            {
                                switch (input.InputType)
                                {
                                    case SPACommon.CriteriaInputType.CheckBox:
                                    {
                                        CheckBox checkBox = (CheckBox) control;
                                        input.InputValue = checkBox.IsChecked.Value;
                                        break;
                                    }

                                    case SPACommon.CriteriaInputType.Date:
                                    {
                                        DateTimePicker picker = (DateTimePicker) control;
                                        input.InputValue = picker.Value;
                                        break;
                                    }

                                    case SPACommon.CriteriaInputType.StandardText:
                                    {
                                        TextBox textBox = control as TextBox;
                                        input.InputValue = textBox.Text;
                                        break;
                                    }

                                    // Empty text stores the int 0 without an error. Text that
                                    // double.TryParse accepts under the current culture is stored
                                    // as a double, so "2.5" gives 2.5. Any other text leaves
                                    // InputValue unchanged and adds one line naming the input.
                                    case SPACommon.CriteriaInputType.Numeric:
                                    {
                                        TextBox textBox = control as TextBox;
                                        if (textBox.Text.Length > 0)
                                        {
                                            double result = 0.0;
                                            if (double.TryParse(textBox.Text, out result))
                                            {
                                                input.InputValue = result;
                                            }
                                            else
                                            {
                                                hasErrors = true;
                                                errorText = errorText + "Not a valid number for parameter: " + input.InputName;
                                                errorText = errorText + Environment.NewLine;
                                            }
                                        }
                                        else
                                        {
                                            input.InputValue = 0;
                                        }
                                        break;
                                    }
                                    // Same rules as Numeric but with int.TryParse, so "12" gives
                                    // 12, while "12.5" or a value beyond the int range is reported
                                    // as not a valid number.
                                    case SPACommon.CriteriaInputType.Integer:
                                    {
                                        TextBox textBox = control as TextBox;
                                        if (textBox.Text.Length > 0)
                                        {
                                            int number = 0;
                                            if (int.TryParse(textBox.Text, out number))
                                            {
                                                input.InputValue = number;
                                            }
                                            else
                                            {
                                                hasErrors = true;
                                                errorText = errorText + "Not a valid number for parameter: " + input.InputName;
                                                errorText = errorText + Environment.NewLine;
                                            }
                                        }
                                        else
                                        {
                                            input.InputValue = 0;
                                        }
                                        break;
                                    }
                                    // No selection is an error. An operator box yields a
                                    // CriteriaOperatorType, which is stored as InputValue. A field
                                    // box yields the name string, which is stored as InputValue
                                    // and, when FieldDef is set, copied to FieldDef.Name and
                                    // parsed into FieldType. Enum.Parse accepts that name only if
                                    // it matches a CriteriaFieldType member.
                                    case SPACommon.CriteriaInputType.CriteriaOperatorBox:
                                    case SPACommon.CriteriaInputType.CustomField:
                                    {
                                        ComboBox comboBox = (ComboBox) control;
                                        if (comboBox.SelectedValue == null)
                                        {
                                            hasErrors = true;
                                            errorText = errorText + "Not a valid selection for parameter: " + input.InputName;
                                            errorText = errorText + Environment.NewLine;
                                        }
                                        else if (comboBox.SelectedValue is SPACommon.CriteriaFieldDefinition)
                                        {
                                            input.FieldDef = comboBox.SelectedValue as SPACommon.CriteriaFieldDefinition;
                                        }
                                        else
                                        {
                                            input.InputValue = comboBox.SelectedValue;
                                            if (input.FieldDef != null)
                                            {
                                                input.FieldDef.Name = comboBox.SelectedValue.ToString();
                                                input.FieldDef.FieldType = (SPACommon.CriteriaFieldType) Enum.Parse(typeof(SPACommon.CriteriaFieldType), comboBox.SelectedValue.ToString());
                                            }
                                        }
                                        break;
                                    }
                                    // Other input types leave their stored value unchanged.
                                    default:
                                        break;
                                }
                            }
                            // A BetweenControl writes its own values back into the inputs of its
                            // group.
                            if (groupTag != null)
                            {
                                BetweenControl betweenControl = control as BetweenControl;
                                if (betweenControl != null)
                                {
                                    betweenControl.UpdateInputs();
                                }
                            }
                        }
                    }
                }
            }
            // All error messages are shown together. Inputs that parsed have already been updated.
            // The window stays open on errors so the input can be corrected; setting DialogResult
            // closes it.
            if (hasErrors)
            {
                MessageBox.Show(errorText);
            }
            else
            {
                base.DialogResult = true;
            }
        }
    }
}
