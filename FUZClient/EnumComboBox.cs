/*
 * Shows the values of one enumeration type in a drop-down list and lets code read or set the
 * chosen value. Setting EnumTypeName resolves a full type name to a Type and hands it to EnumType.
 * EnumType then refills the items with the enumeration's values. Value reads and writes the
 * selection, checking against the current enumeration. AllowEmpty decides whether an unselected
 * state may remain once a type is loaded.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

#endregion

#region EnumComboBox

namespace CALVITRO.FUZClient
{
    public class EnumComboBox : ComboBox
    {
        #region GUI: InitializeComponent

        #region Dispose

        protected override void Dispose(bool disposing)
        { if (disposing && components != null) { components.Dispose(); } base.Dispose(disposing); }

        #endregion

        #region InitializeComponent

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Variables

        private bool allowEmpty = true;
        private System.Type enumType = null;
        private const string NULL = "(null)";

        #endregion

        #region Propreties

        #region AllowEmpty

        public bool AllowEmpty
        {
            get { return this.allowEmpty; }
            set
            {
                this.allowEmpty = value;
                // Only forces a selection when items exist from a loaded type and nothing is
                // picked yet; turning AllowEmpty on never clears the current selection.
                if (!this.allowEmpty && this.SelectedIndex == -1 && this.enumType != null) { this.SelectedIndex = 0; }
            }
        }

        #endregion

        #region EnumName

        public string EnumTypeName
        {
            // Returns the "(null)" sentinel when no type is set, so the value the getter returns
            // can be fed back to the setter.
            get { return (this.enumType == null ? EnumComboBox.NULL : this.enumType.FullName); }
            set
            {
                // The sentinel clears the type and the items instead of searching for a type named
                // "(null)".
                if (value == EnumComboBox.NULL) { this.EnumType = null; return; }

                // The search order is the assembly that called this setter, then this control's
                // own assembly, then each assembly this control's assembly references.
                Type t = Assembly.GetCallingAssembly().GetType(value);
                
                // try to get type from executing assembly
                if (t == null) { t = Assembly.GetExecutingAssembly().GetType(value); }
                
                // try to get type from refferenced assemblies
                if (t == null) 
                {
                    // cache executing assembly
                    Assembly eAssbly = Assembly.GetExecutingAssembly();
                   
                    AssemblyName[] arefferenced = eAssbly.GetReferencedAssemblies();
                   
                    for (int i = 0; i < arefferenced.Length; i++) 
                    {
                        AssemblyName asmb = arefferenced[i];
                   
                        // Each referenced assembly is loaded in turn, and the loop stops at the
                        // first one that defines the name.
                        Assembly rAsmb = Assembly.Load(asmb);
                   
                        t = rAsmb.GetType(value);
                        if (t != null) { break; }
                     }               
                }
                
                if (t == null) 
                { throw new Exception("No such type name " + value + " found in calling, " +
                    "executing or refferenced assembly/ies."); }

                this.EnumType = t;
                
            }
        }

        #endregion

        #region EnumType

        public System.Type EnumType
        {
            get { return this.enumType; }
            set 
            {
                // Clearing the items also drops any selection, so Value reads null afterwards.
                if (value == null) { this.enumType = null; this.Items.Clear(); return; }
                
                if (!value.IsEnum) { throw new ArgumentException("Datatype " + value.FullName + " is not enumeration."); }

                this.enumType = value;

                this.Items.Clear();

                // Items hold the boxed enumeration values themselves, so SelectedItem and Value
                // return typed enum values and the list shows their names.
                foreach (object o in Enum.GetValues(value)) { this.Items.Add(o); }
                
                // Selects the first value in Enum.GetValues order, for example the first defined
                // constant of a new type, when an empty selection is not allowed.
                if (!this.AllowEmpty) { this.SelectedIndex = 0; }
            }
        }

        #endregion

        #region Value

        public object Value
        {
            get { return base.SelectedItem; }
            set 
            { 
                // Null clears the selection even when AllowEmpty is false.
                if (value == null) { base.SelectedIndex = -1; return; }
                
                if (this.enumType == null) { throw new Exception("Unable to set Value property when EnumType property value is null."); }
                
                if (!Enum.IsDefined(this.enumType, value)) 
                { throw new Exception("Value " + value.ToString() + " is not valid for enumeration " + this.enumType.ToString()); }

                base.SelectedItem = value;
            }
        }

        #endregion

        #endregion

        #region Constructor

        public EnumComboBox() 
        {
            this.InitializeComponent();

            // DropDownList keeps the user from typing text that is not one of the listed values.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.AllowEmpty = true;
        }

        #endregion
    }
}

#endregion
