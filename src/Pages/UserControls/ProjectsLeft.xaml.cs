/*
 * Collects the project upload's left-hand inputs: tags, a project, a folder in that project, and a
 * description. On load it requests the project list, and the reply is sorted by name before the
 * first project is selected. That selection fires the selection handler, which requests the
 * project's folders, and the folder reply then selects the first folder. Both replies come back
 * through FinishedDownloadingData and are told apart by the request ids that the launch calls
 * wrote into HttpRequestIdConstants. Each tag is a button in TagsPanel mirrored in TagsList, and
 * clicking the button removes it from both.
 */
using DorveDex.Constants;
using DorveDex.Helpers;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;
using DorveDex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorveDex.DTO;

namespace DorveDex.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for ProjectsLeft.xaml
    /// </summary>
    public partial class ProjectsLeft : UserControl
    {
        /// <summary>
        /// Tag texts in the order they were added. The list is null until the first tag is added,
        /// and duplicates are kept.
        /// </summary>
        private List<string> TagsList;
        public ProjectsLeft()
        {
            this.InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            AddTagClick();
        }
        private void AddTagClick()
        {
            // The validated text replaces the box contents before the emptiness check and is
            // reused for both the button and the list.
            TagTextBox.Text = StringUtils.ValidateString(TagTextBox.Text);
            if (TagTextBox.Text.Length <= 0) return;
            AddButtonByName(TagTextBox.Text, TagsPanel);
            if (TagsList == null)
            {
                TagsList = new List<string>();
            }

            TagsList.Add(TagTextBox.Text);
            TagTextBox.Text = "";
        }

        private void AddButtonByName(string name, WrapPanel parent)
        {
            if (name == null || parent == null || name.Length <= 0) return;
            // Tag holds the panel, so the click handler removes the button from the panel it was
            // placed in.
            var b = new Button { Content = name, Tag = parent, Padding = new Thickness(4, 0, 25, 0) };
            b.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The width is the natural width plus 30, capped at 150 by MaxWidth; for example, a
            // desired width of 60 gives 90, and a desired width of 200 gives 230, shown as 150.
            var extraSpace = b.DesiredSize.Width + 30;
            b.Margin = new Thickness(0, 0, 5, 5);
            b.Style = (Style)FindResource("BlueTagButtonStyle");
            b.Click += file_button_click;
            parent.Children.Add(b);
            b.Width = extraSpace;
            b.MaxWidth = 150;
        }

        private void file_button_click(object sender, System.EventArgs e)
        {
            if (TagsList == null)
            {
                TagsList = new List<string>();
            }
            else
            {
                // Only the first matching text is removed, so each clicked button removes one
                // entry when tags repeat.
                TagsList.Remove(((Button)sender).Content.ToString());
            }

            ((WrapPanel)((Button)sender).Tag).Children.Remove((Button)sender);
        }
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            StartDownloadProjects();
        }
        private void StartDownloadProjects()
        {
            if (DataManager.Instance.CurrentUser != null)
            {

                // The out argument stores the request id that FinishedDownloadingData matches
                // replies against.
                ServerManager.LaunchProjectListRequest(DataManager.Instance.CurrentUser.ApiToken,
                    FinishedDownloadingData, this, out HttpRequestIdConstants.ProjectsDownloadFinishedId);
            }
        }

        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            // An error from either request shows the response text in a dialog.
            if (!e.isError)
            {
                if (HttpRequestIdConstants.ProjectsDownloadFinishedId == e.requestId)
                {
                    var prj = (List<Project>)e.responseObject;
                    // String.CompareTo orders the names by current-culture comparison.
                    prj.Sort((p1, p2) => p1.ProjectName.CompareTo(p2.ProjectName));
                    ProjectsComboBox.ItemsSource = prj.ToArray();
                    // Selecting the first project raises ProjectsComboBox_SelectionChanged_1,
                    // which starts the folder request.
                    ProjectsComboBox.SelectedIndex = 0;
                }
                else if (HttpRequestIdConstants.FoldersDownloadFinishedId == e.requestId)
                {
                    var fold = (List<Folder>)e.responseObject;

                    FoldersComboBox.ItemsSource = fold.ToArray();
                    // Choosing the first folder makes isDataFilledCorrectly return true.
                    FoldersComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                DialogHelper.ShowMessageDialog(e.responseObject.ToString());
            }

        }

        private void ProjectsComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (DataManager.Instance.CurrentUser != null)
            {
                string projectId = ((Project)(sender as ComboBox).SelectedItem).Id;
                ServerManager.LaunchProjectFolderListRequest(DataManager.Instance.CurrentUser.ApiToken, projectId,
                    FinishedDownloadingData, this, out HttpRequestIdConstants.FoldersDownloadFinishedId);

                // The previous project's folders are cleared at once, so no folder is selected
                // until the new reply arrives.
                FoldersComboBox.ItemsSource = new List<Folder>();
            }
        }
        public bool isDataFilledCorrectly()
        {
            // The inputs count as valid only once a folder is selected, and GetFolderId relies on
            // this because it casts the selected item.
            return FoldersComboBox.SelectedItem != null;
        }

        public double GetFolderId()
        {
            // Precondition: isDataFilledCorrectly returned true.
            return ((Folder)FoldersComboBox.SelectedItem).Id;
        }
        public string GetDescription()
        {
            return DescriptionTextBox.Text;
        }
        public List<string> GetTags()
        {
            return TagsList;
        }
        /// <summary>
        /// Method that launches AddTagClick when the enter key is pressed and the tag textbox is focused.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TagTextBox_KeyDown_1(object sender, KeyEventArgs e)
        {
            LoginUserControl.isEnter( AddTagClick, e);
        }
    }
}
