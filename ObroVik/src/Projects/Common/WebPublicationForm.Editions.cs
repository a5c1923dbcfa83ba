/*
 * Keeps the edition combo box and the comma-separated supportedEditions preference in step
 * whenever the user commits a selection. Editions sit at the front of the combo's item list and
 * the two command entries "<New...>" and "<Edit...>" are kept as its last two items. Choosing a
 * command opens a dialog to add or edit editions; choosing a real edition swaps the previously
 * selected edition for it in the preference. The handler compares against and then refreshes
 * editionSelectedIndex, and holds lockEditionUpdate true while it runs. Dispose releases the
 * designer components container before the base form cleanup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObroVik.Projects.Common {
    public partial class WebPublicationForm : Form, IApplicationContext {

        private void msiEditionCmb_SelectionChangeCommitted(object sender, EventArgs e) {
            this.lockEditionUpdate = true;
            // Entries beginning with "<" are command entries, not editions.
            if (this.msiEditionCmb.Text.StartsWith("<")) {
                string item = (string)this.msiEditionCmb.SelectedItem;
                // Reverts to the previous selection so a command entry never stays selected, while
                // item keeps the chosen command.
                this.msiEditionCmb.SelectedIndex = this.editionSelectedIndex;
                // Commands run only while the drop-down list is open; otherwise the selection is
                // simply reverted.
                if (this.msiEditionCmb.DroppedDown) {
                    switch (item) {
                        case "<New...>":
                            using (AddNewEditionForm addForm = new AddNewEditionForm()) {
                                if (addForm.ShowDialog(this) == DialogResult.OK) {
                                    // An exact duplicate name is skipped. A new name goes at Count
                                    // - 2, just before the two command entries, so with [A,
                                    // <New...>, <Edit...>] it lands at index 1.
                                    if (this.msiEditionCmb.FindStringExact(addForm.EditionName) == -1 && this.msiEditionCmb.Items.Count >= 2)
                                        this.msiEditionCmb.Items.Insert(this.msiEditionCmb.Items.Count - 2, addForm.EditionName);
                                }
                                // Falls back to the first edition when nothing is selected and at
                                // least one edition exists.
                                if (this.msiEditionCmb.SelectedIndex == -1 && this.msiEditionCmb.Items.Count > 2) this.msiEditionCmb.SelectedIndex = 0;
                            }
                            break;
                        case "<Edit...>":
                            using (EditEditionsForm editForm = new EditEditionsForm()) {
                                // Only real editions are copied into the dialog's list view;
                                // command entries are left out.
                                foreach (string edition in this.msiEditionCmb.Items) {
                                    if (!edition.StartsWith("<")) editForm.View.Items.Add(edition);
                                }
                                string oldEditionName = this.msiEditionCmb.Text;
                                editForm.SetCurrentEditionName(oldEditionName);
                                editForm.ShowDialog(this);
                                if (editForm.IsDirty) {
                                    // Rebuilds the list from the dialog's result, then re-appends
                                    // the two command entries so they stay last.
                                    this.msiEditionCmb.Items.Clear();
                                    if (editForm.View.Items.Count > 0) {
                                        foreach (ListViewItem lvItem in editForm.View.Items) {
                                            this.msiEditionCmb.Items.Add(lvItem.Text);
                                        }
                                    }
                                    this.msiEditionCmb.Items.Add("<New...>");
                                    this.msiEditionCmb.Items.Add("<Edit...>");
                                    // Selects the edition the dialog reports as current. Otherwise
                                    // it selects the first edition, or nothing if only the two
                                    // commands remain.
                                    if (!String.IsNullOrEmpty(editForm.CurrentEditionName)) {
                                        this.msiEditionCmb.SelectedItem = editForm.CurrentEditionName;
                                    }
                                    else {
                                        if (this.msiEditionCmb.Items.Count > 2) this.msiEditionCmb.SelectedIndex = 0;
                                        else this.msiEditionCmb.SelectedIndex = -1;
                                    }
                                    if (!String.IsNullOrEmpty(this.msiPreferences.supportedEditions)) {
                                        // With no edition selected, the preference is cleared
                                        // entirely.
                                        if (this.msiEditionCmb.SelectedIndex == -1) {
                                            this.msiPreferences.supportedEditions = String.Empty;
                                        }
                                        else {
                                            bool isEditionChanged = false;
                                            List<int> toRemove = new List<int>();
                                            // Each stored edition that no longer exists in the
                                            // combo is marked for removal.
                                            List<string> pEditionList = new List<string>(this.msiPreferences.supportedEditions.Split(new char[] {','}));
                                            for (int i = 0; i < pEditionList.Count; i++) {
                                                int index = this.msiEditionCmb.FindStringExact(pEditionList[i]);
                                                if (index == -1) toRemove.Add(i);
                                            }
                                            if (toRemove.Count > 0) {
                                                isEditionChanged = true;
                                                // Removes from the highest index down so earlier
                                                // indices stay valid; toRemove [0,2] on [X,A,Y]
                                                // removes Y, then X, leaving [A].
                                                for (int j = toRemove.Count - 1; j >= 0; j--) pEditionList.RemoveAt(toRemove[j]);
                                                // Only after pruning is the current edition added if
                                                // it is missing.
                                                if (!pEditionList.Contains(this.msiEditionCmb.Text)) pEditionList.Add(this.msiEditionCmb.Text);
                                            }
                                            if (isEditionChanged) {
                                                // Rejoins the list with commas, no comma before the
                                                // first entry.
                                                this.msiPreferences.supportedEditions = String.Empty;
                                                foreach (string edition in pEditionList) {
                                                    if (!String.IsNullOrEmpty(this.msiPreferences.supportedEditions)) this.msiPreferences.supportedEditions += ",";
                                                    this.msiPreferences.supportedEditions += edition;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else {
                string oldItem = String.Empty;
                // A stored index below zero leaves oldItem empty, so the preference below is left
                // unchanged.
                if (!(this.editionSelectedIndex < 0)) oldItem = (string)this.msiEditionCmb.Items[this.editionSelectedIndex];
                // The swap happens only when the preference already holds editions and a previous
                // edition is known.
                if (!String.IsNullOrEmpty(this.msiPreferences.supportedEditions) && !String.IsNullOrEmpty(oldItem)) {
                    string newItem = this.msiEditionCmb.Text;
                    if (this.msiEditionCmb.SelectedIndex == -1) {
                        this.msiPreferences.supportedEditions = String.Empty;
                    }
                    else {
                        bool isEditionChanged = false;
                        List<string> pEditionList = new List<string>(this.msiPreferences.supportedEditions.Split(new char[] { ',' }));
                        // Swaps the old edition for the new one; with "A,B", old A and new C, A is
                        // removed and C appended, giving "B,C". If the new edition is already
                        // listed, the old one stays.
                        int itemIndex = pEditionList.IndexOf(oldItem);
                        if (itemIndex >= 0) {
                            if (!pEditionList.Contains(newItem)) {
                                pEditionList.RemoveAt(itemIndex);
                                isEditionChanged = true;
                            }
                        }
                        // The new edition is appended if still absent, even when the old one was
                        // not in the list.
                        if (!pEditionList.Contains(newItem)) {
                            pEditionList.Add(newItem);
                            isEditionChanged = true;
                        }
                        if (isEditionChanged) {
                            this.msiPreferences.supportedEditions = String.Empty;
                            foreach (string edition in pEditionList) {
                                // Rebuilds the comma-separated string only when the list actually
                                // changed.
                                if (!String.IsNullOrEmpty(this.msiPreferences.supportedEditions)) this.msiPreferences.supportedEditions += ",";
                                this.msiPreferences.supportedEditions += edition;
                            }
                        }
                    }
                }
            }
            // Stores the committed index, which may have been reverted or set by a dialog, for
            // comparison on the next commit.
            this.editionSelectedIndex = this.msiEditionCmb.SelectedIndex;
            this.lockEditionUpdate = false;
        }
    }

    #region Dispose

    public partial class WebPublicationForm {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The designer components are disposed only on an explicit Dispose call and only if
            // the container was created.
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    #endregion
}
