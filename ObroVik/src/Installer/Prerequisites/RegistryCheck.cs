/*
 * Edits one registry install check as a WinForms control with three text boxes: the property name,
 * the registry key and an optional value name. SaveToFile and LoadFromFile round-trip those fields
 * as attributes of a RegistryCheck XML element. Build turns them into a Manifests.RegistryCheck on
 * a Product or Package, then adds the property to Helpers.BuiltProperties with the culture of the
 * enclosing UIChecks host. Edits set a dirty flag that loading and saving clear. Changes to the
 * key text relabel the owning ListViewItem, so that item must be set before the key box changes,
 * including during LoadFromFile.
 */
using System.Windows.Forms;
using System.Xml;
using ObroVik.Installer.Prerequisites.Manifests;
using System;

namespace ObroVik.Installer.Prerequisites
{
	internal class RegistryCheck : UserControl 
	{
		/// <summary>
		/// These attribute names are the saved file format; renaming them stops LoadFromFile from
		/// reading files saved with the old names.
		/// </summary>
		const string PropertyAttribute = "Property";
		const string RegKeyAttribute = "RegKey";
		const string RegValueAttribute = "RegValue";

		public const string SaveFileElementName = "RegistryCheck";

		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Label Label3;
		private System.Windows.Forms.TextBox PropertyTextbox;
		private System.Windows.Forms.TextBox RegistryValueTextbox;
        private System.Windows.Forms.TextBox RegKeyTextbox;
		bool m_Dirty;
		/// <summary>
		/// List entry that represents this check; SetListViewItemText and Build both dereference
		/// it, so a control made with the parameterless constructor fails in either of them.
		/// </summary>
		public ListViewItem m_mylistViewItem;
		private ToolTip toolTip1;
		private System.ComponentModel.IContainer components = new System.ComponentModel.Container();

		public RegistryCheck()
		{
			// Each instance adds a weak reference to the static __ENCList under a lock on that
			// list; the weak reference does not keep the control alive.
			lock(__ENCList)
			  { 
				__ENCList.Add( new System.WeakReference(this)); 
			  }

			m_Dirty = false;

			//This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.RegistryValueTextbox = new System.Windows.Forms.TextBox();
			this.Label3 = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.RegKeyTextbox = new System.Windows.Forms.TextBox();
            this.PropertyTextbox = new System.Windows.Forms.TextBox();
			this.Label1 = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// RegistryValueTextbox
			// 
			this.RegistryValueTextbox.Location = new System.Drawing.Point(6, 120);
			this.RegistryValueTextbox.Name = "RegistryValueTextbox";
			this.RegistryValueTextbox.Size = new System.Drawing.Size(248, 23);
			this.RegistryValueTextbox.TabIndex = 2;
			this.toolTip1.SetToolTip(this.RegistryValueTextbox, "Optional. Name of the Registry Value to read.\r\nThis is the data that is actually " +
        "put into the Property.");
			this.RegistryValueTextbox.TextChanged += new System.EventHandler(this.RegistryValueTextbox_TextChanged);
			// 
			// Label3
			// 
			this.Label3.AutoSize = true;
			this.Label3.Location = new System.Drawing.Point(3, 102);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(83, 15);
			this.Label3.TabIndex = 14;
			this.Label3.Text = "Registry value:";
			// 
			// Label2
			// 
			this.Label2.AutoSize = true;
			this.Label2.Location = new System.Drawing.Point(3, 52);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(228, 15);
			this.Label2.TabIndex = 12;
			this.Label2.Text = "Registry key (ex: HKCU\\Software\\MyApp):";
			// 
			// RegKeyTextbox
			// 
			this.RegKeyTextbox.Location = new System.Drawing.Point(6, 70);
            this.RegKeyTextbox.Name = "RegKeyTextbox";
            this.RegKeyTextbox.Size = new System.Drawing.Size(248, 23);
			this.RegKeyTextbox.TabIndex = 1;
            this.toolTip1.SetToolTip(this.RegKeyTextbox, "Required. Registry Key to Read. Use shortcut values for the hive. \r\nExample: HKC" +
        "U\\Software\\Microsoft\\GenericBootstrapper\\1.0");
            this.RegKeyTextbox.TextChanged += new System.EventHandler(this.RegKeyTextbox_Changed);
			// 
			// PropertyTextbox
			// 
			this.PropertyTextbox.Location = new System.Drawing.Point(6, 22);
			this.PropertyTextbox.Name = "PropertyTextbox";
			this.PropertyTextbox.Size = new System.Drawing.Size(156, 23);
			this.PropertyTextbox.TabIndex = 0;
			this.toolTip1.SetToolTip(this.PropertyTextbox, "Required. The name of the property to store the registry value in.\r\nThis is the p" +
        "roperty that will be used by an Install Condition.");
			this.PropertyTextbox.TextChanged += new System.EventHandler(this.PropertyTextbox_TextChanged);
			// 
			// Label1
			// 
			this.Label1.AutoSize = true;
			this.Label1.Location = new System.Drawing.Point(3, 4);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(139, 15);
			this.Label1.TabIndex = 10;
			this.Label1.Text = "Property for check result:";
			// 
			// toolTip1
			// 
			this.toolTip1.ShowAlways = true;
			// 
			// RegistryCheck
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.RegistryValueTextbox);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.RegKeyTextbox);
			this.Controls.Add(this.PropertyTextbox);
			this.Controls.Add(this.Label1);
			this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = SaveFileElementName;
			this.Size = new System.Drawing.Size(260, 201);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Use this constructor whenever the key text may change or Build will run, since both
		/// reach the owner item.
		/// </summary>
		public RegistryCheck( System.Windows.Forms.ListViewItem ownerListViewItem ) : this()
		{
			m_mylistViewItem = ownerListViewItem;
		}

		public void Build( Element nodeToAddTo, BootstrapperProduct rootProduct)
		{
			ValueProperty mappedProperty = new ValueProperty(PropertyTextbox.Text);
			Manifests.RegistryCheck mappedCondition = new Manifests.RegistryCheck(mappedProperty, RegKeyTextbox.Text, RegistryValueTextbox.Text);
			// Any node that is not a Product is cast to Package, so any other Element type raises
			// InvalidCastException here.
			if (nodeToAddTo is Product) 
					((Product)nodeToAddTo).InstallChecks.Add(mappedCondition);
				else 
					((Package)nodeToAddTo).InstallChecks.Add(mappedCondition);

            // Walks up the parent chain from the owning ListView to the first UIChecks ancestor,
            // whose culture tags the built property. The check has already been added above, so if
            // no ancestor is found the exception comes after InstallChecks was changed.
            System.Windows.Forms.Control tParentForm = m_mylistViewItem.ListView;
            while (tParentForm != null)
            {
                if ((tParentForm is UIChecks))
                {
                    break;
                }
                tParentForm = tParentForm.Parent;
            }
			if (tParentForm== null) throw new Exception("Registry Check not hosted in a Package or InstallFile. Contect developer for assistance.");
            Helpers.BuiltProperties.Add(new Helpers.valueProperty(mappedProperty, Helpers.GetCulture(tParentForm)));

		}

		public void LoadFromFile(XmlElement nodeToLoadFrom)
		{
			// The attribute indexer returns null for a missing attribute, so a file element
			// lacking any of the three attributes makes these lines throw NullReferenceException.
			this.RegKeyTextbox.Text = nodeToLoadFrom.Attributes[RegKeyAttribute].Value;
			this.RegistryValueTextbox.Text = nodeToLoadFrom.Attributes[RegValueAttribute].Value;
			this.PropertyTextbox.Text = nodeToLoadFrom.Attributes[PropertyAttribute].Value;
			// Setting the Text properties above fires the TextChanged handlers, which mark the
			// control dirty; this reset has to come after them.
			m_Dirty = false;
		}

		private void PropertyTextbox_TextChanged(object sender, System.EventArgs e)
		{
			m_Dirty = true;
		}

		private void RegistryValueTextbox_TextChanged(object sender, System.EventArgs e)
		{
			m_Dirty = true;
		}

		private void RegKeyTextbox_Changed(object sender, System.EventArgs e)
		{
			// Only the key box relabels the list item, and it sets a fixed caption rather than the
			// key text.
			SetListViewItemText();
			m_Dirty = true;
		}

		public void SaveToFile(XmlElement nodeToAddTo)
		{
			// Elements are created through the parent's OwnerDocument so they belong to the same
			// document before AppendChild; each call appends a new child, so saving twice into the
			// same node yields two elements.
			XmlElement targetFileNode = nodeToAddTo.OwnerDocument.CreateElement(SaveFileElementName);

			XmlAttribute hkeyAttribute = nodeToAddTo.OwnerDocument.CreateAttribute(RegKeyAttribute);
			hkeyAttribute.Value = this.RegKeyTextbox.Text;
			targetFileNode.Attributes.Append(hkeyAttribute);

			XmlAttribute valueAttribute = nodeToAddTo.OwnerDocument.CreateAttribute(RegValueAttribute);
			valueAttribute.Value = this.RegistryValueTextbox.Text;
			targetFileNode.Attributes.Append(valueAttribute);

			XmlAttribute propertyAttribute = nodeToAddTo.OwnerDocument.CreateAttribute(PropertyAttribute);
			propertyAttribute.Value = this.PropertyTextbox.Text;
			targetFileNode.Attributes.Append(propertyAttribute);

			nodeToAddTo.AppendChild(targetFileNode);
			m_Dirty = false;
		}

		private void SetListViewItemText()
		{
            m_mylistViewItem.Text = "Registry Check";
		}

		public string CheckProperty
		{
			get
			{
				return  this.PropertyTextbox.Text;
			}
		}

		/// <summary>
		/// True after any edit since construction, the last load or the last save.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return m_Dirty;
			}
		}

		#region Class-wide Collection so that children can be Garbaged Collected

		/// <summary>
		/// Shared by all instances and guarded by locking the list itself in the constructor.
		/// </summary>
		private static System.Collections.Generic.List<System.WeakReference> __ENCList = new System.Collections.Generic.List<WeakReference>();

		#endregion Class-wide Collection so that children can be Garbaged Collected
	}
}
