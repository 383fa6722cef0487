/*
 * Collects the media-library upload's left-hand inputs: free-form tags, a category, and one credit
 * text field per attribute of the chosen category. On load it requests the category list, and the
 * reply fills CategoryComboBox behind a leading default-constructed category. Choosing a category
 * whose Id is not empty requests that category's credit attributes. Both replies arrive at
 * FinishedDownloadingData, which tells them apart by comparing the reply's request id with the ids
 * that the launch calls wrote into HttpRequestIdConstants. TagsList, MediaLibraryAttributes and
 * creditEditFields hold the state that the public getters hand back, and creditEditFields is kept
 * index-aligned with MediaLibraryAttributes.
 */
using DorveDex.DTO;
using System;
using System.Collections.Generic;
using DorveDex.Utils;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorveDex.Constants;
using DorveDex.Helpers;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;

namespace DorveDex.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for MediaLibraryLeft.xaml
    /// </summary>
    public partial class MediaLibraryLeft : UserControl
    {
        /// <summary>
        /// Tag texts in the order they were added. The list stays null until the first tag is
        /// added, so GetTags can return null. Duplicates are kept, one entry per button.
        /// </summary>
        private List<string> TagsList;
        /// <summary>
        /// Credit attributes of the selected category from the last reply. The field is null when
        /// no category is chosen or when the request failed.
        /// </summary>
        private List<MediaAttributeType> MediaLibraryAttributes;
        /// <summary>
        /// Holds one TextBox per entry of MediaLibraryAttributes at the same index, so that
        /// GetMediaLibraryAttributes can copy each box's text into the matching attribute.
        /// </summary>
        private List<TextBox> creditEditFields ;

        public MediaLibraryLeft()
        {
            this.InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            AddTagClick();
        }
        private void AddTagClick()
        {
            // The box is overwritten with the result of ValidateString first, so the emptiness
            // check, the button and the list entry all use that same value.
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
            // The button keeps its panel in Tag, so file_button_click removes it from the panel it
            // was placed in.
            var b = new Button { Content = name, Tag = parent, Padding = new Thickness(0, 0, 20, 0) };
            // Measuring with unbounded space gives the text's natural width, and the fixed width
            // is set to that plus 30; for example, a desired width of 60 yields 90.
            b.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var extraSpace = b.DesiredSize.Width + 30;
            b.Margin = new Thickness(0, 0, 5, 5);
            b.Style = (Style)FindResource("BlueTagButtonStyle");
            b.Click += file_button_click;
            parent.Children.Add(b);
            b.Width = extraSpace;

        }

        private void file_button_click(object sender, System.EventArgs e)
        {
            // A null list has nothing to remove, so it is only created here.
            if (TagsList == null)
            {
                TagsList = new List<string>();
            }
            else
            {
                // List.Remove drops only the first matching text, so when tags repeat, each
                // clicked button removes one entry.
                TagsList.Remove(((Button)sender).Content.ToString());
            }

            ((WrapPanel)((Button)sender).Tag).Children.Remove((Button)sender);
        }

        private void StartDownloadDataForScreen()
        {
            if (DataManager.Instance.CurrentUser != null)
            {
                // The out argument stores this request's id in the shared constant that
                // FinishedDownloadingData compares against.
                ServerManager.LaunchMediaLibraryCategoriesRequest(DataManager.Instance.CurrentUser.ApiToken, FinishedDownloadingData, this, out HttpRequestIdConstants.GetMediaLibraryFinishedId);
            }
        }

        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            // Replies are told apart by request id, and a reply that matches neither stored id is
            // ignored.
            if (HttpRequestIdConstants.GetMediaLibraryFinishedId == e.requestId)
            {
                if (!e.isError)
                {
                    var cats = new List<MediaLibraryCategory>();
                    // A default-constructed category goes ahead of the server's list. Selecting an
                    // entry whose Id has length zero clears the credit fields instead of
                    // requesting them.
                    cats.Add(new MediaLibraryCategory());
                    cats.AddRange((List<MediaLibraryCategory>)e.responseObject);

                    CategoryComboBox.ItemsSource = cats.ToArray();
                }
                else
                {
                    DialogHelper.ShowMessageDialog(e.responseObject.ToString());
                }
            }
            else if (HttpRequestIdConstants.CreditsDownloadFinishedId == e.requestId)
            {
                if (!e.isError)
                {
                    MediaLibraryAttributes = (List<MediaAttributeType>)e.responseObject;
                    // The old credit boxes are removed before either branch runs, so a new
                    // category never shows the previous category's fields.
                    CreditsEditField.Children.Clear();
                    if (MediaLibraryAttributes != null && MediaLibraryAttributes.Count > 0)
                    {
                        SelectCategoryLabel.Visibility = Visibility.Hidden;
                        // The list must exist before AddCreditEditField runs, because that method
                        // adds to it.
                        creditEditFields = new List<TextBox>();
                        for (int i = 0; i < MediaLibraryAttributes.Count; i++)
                        {
                            AddCreditEditField(MediaLibraryAttributes[i].AttributeName);
                        }
                    }
                    else
                    {
                        creditEditFields = null;
                        CreditsEditField.Children.Clear();
                        SelectCategoryLabel.Text = "No credits available for this category.";
                        SelectCategoryLabel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // On a failed reply, all credit state is reset, so GetMediaLibraryAttributes
                    // returns null.
                    MediaLibraryAttributes = null;
                    creditEditFields = null;
                    CreditsEditField.Children.Clear();
                    SelectCategoryLabel.Text = "No credits available for this category.";
                    SelectCategoryLabel.Visibility = Visibility.Visible;
                }
            }
        }

        private void AddCreditEditField(string hint)
        {
            // The attribute name is stored in Tag, and the box starts with no text.
            var tb = new TextBox
            {
                Tag = hint,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(8, 0, 0, 0),
                Style = (Style)FindResource("RalmetoTextBoxStyle"),
                Width= 295,
                HorizontalAlignment=HorizontalAlignment.Left
            };

            creditEditFields.Add(tb);

            CreditsEditField.Children.Add(tb);
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            StartDownloadDataForScreen();
        }

        private void CategoryComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (DataManager.Instance.CurrentUser != null)
            {
                string catId = ((MediaLibraryCategory)(sender as ComboBox).SelectedItem).Id;
                // A non-empty Id requests that category's credits, and the reply arrives at
                // FinishedDownloadingData under CreditsDownloadFinishedId.
                if (catId.Length > 0)
                {
                    ServerManager.LaunchMediaLibraryCreditListRequest(DataManager.Instance.CurrentUser.ApiToken, 
                                      catId, FinishedDownloadingData, this, out HttpRequestIdConstants.CreditsDownloadFinishedId);
                }
                else
                {
                    MediaLibraryAttributes = null;
                    creditEditFields = null;
                    CreditsEditField.Children.Clear();
                    SelectCategoryLabel.Text = "Select a category to see available list of credits.";
                    SelectCategoryLabel.Visibility = Visibility.Visible;
                }

             }
        }

        public bool isDataFilledCorrectly()
        {
            // Always reports the inputs as valid.
            return true;
        }
        public string getSelectedCategoryId()
        {
            // Returns an empty string when nothing is selected or when reading the selection
            // throws.
            try
            {
                if(CategoryComboBox.SelectedItem!=null)
                    return ((MediaLibraryCategory)CategoryComboBox.SelectedItem).Id;
                return "";

            }catch(Exception ex){
                return "";
            }
        }
        public List<string> GetTags()
        {
            return TagsList;
        }

        public List<MediaAttributeType> GetMediaLibraryAttributes()
        {
            // The typed text is copied into the attributes only when the box count equals the
            // attribute count. Otherwise the list is returned unchanged, and it may be null.
            if (creditEditFields != null && creditEditFields.Count > 0 && creditEditFields.Count == MediaLibraryAttributes.Count)
            {
                for (int i = 0; i < MediaLibraryAttributes.Count; i++)
                {
                    if (MediaLibraryAttributes[i] != null && creditEditFields[i] != null)
                    {
                        MediaLibraryAttributes[i].AttributeValue = creditEditFields[i].Text;
                    }
                }
            }
            return MediaLibraryAttributes;
        }
        /// <summary>
        /// Method that launches AddTagClick when the enter key is pressed and the tag textbox is focused.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TagTextBox_KeyDown_1(object sender, KeyEventArgs e)
        {
            LoginUserControl.isEnter(AddTagClick, e);
        }

    }
}
