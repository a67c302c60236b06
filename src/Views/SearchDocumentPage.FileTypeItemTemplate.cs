/*
 * Builds, in code, one row of a file-type list: a ViewCell whose grid shows an icon chosen from
 * the item's Data.Value next to a label showing that same value. LoadDataTemplate first searches
 * parentValues for the name scope that holds "lstViewFileType", so that tapping a row can run that
 * list's FileTypeItemTappedCommand with the row's item. Triggers on the grid tint the row when its
 * item is selected, with a colour picked by the current Settings.Theme. Triggers on the image
 * replace the default icon with one that matches a translated file-type name.
 */
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChatPointX.Views
{
    public partial class SearchDocumentPage : ContentPage
    {
        private sealed partial class FileTypeItemTemplate
        {
            /// <summary>
            /// Parents searched in order for the name scope that holds the list; set before
            /// LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                object fileTypeList = null;
                // Stops at the first BindableObject whose name scope finds the list, so an earlier
                // parent wins over a later one.
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        fileTypeList = NameScope.GetNameScope(bindable)?.FindByName("lstViewFileType");
                        if (fileTypeList != null)
                            break;
                    }
                }

                // Both conditions must hold for the background to apply: Settings.Theme must equal
                // the given theme string and Selected must match "True"; for example, theme "2"
                // with Selected gives #888822.
                MultiTrigger SelectedTrigger(string theme, Color background)
                {
                    var trigger = new MultiTrigger(typeof(Grid));
                    trigger.Conditions.Add(new BindingCondition { Binding = new Binding(".", source: Settings.Theme), Value = theme });
                    trigger.Conditions.Add(new BindingCondition { Binding = new Binding("Selected"), Value = "True" });
                    trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = background });
                    return trigger;
                }

                // The compared value is the translated text of the key, so Data.Value must hold
                // the localized name. For example, the translation of "FileType_PDF" switches the
                // icon to doc_type_pdf.png.
                DataTrigger FileTypeTrigger(string fileTypeKey, string imageFile)
                {
                    var trigger = new DataTrigger(typeof(Image))
                    {
                        Binding = new Binding("Data.Value"),
                        Value = new TranslateExtension { Text = fileTypeKey }.ProvideValue(null)
                    };
                    trigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile(imageFile) });
                    return trigger;
                }

                // A fixed 100-unit icon column, a star title column taking the remaining width,
                // and one row 45 units high.
                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                var tapGesture = new TapGestureRecognizer();
                // Bound through the list's BindingContext because the row's own BindingContext is
                // the item, not the object that owns the command; "." passes the item itself as
                // the parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.FileTypeItemTappedCommand", source: fileTypeList));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                grid.Triggers.Add(SelectedTrigger("0", Color.FromHex("#ccccff")));
                grid.Triggers.Add(SelectedTrigger("1", Color.FromHex("#ccccff")));
                grid.Triggers.Add(SelectedTrigger("2", Color.FromHex("#888822")));

                // "doc_type_others" remains the icon whenever none of the file-type triggers below
                // matches.
                var typeImage = new Image
                {
                    Source = ImageSource.FromFile("doc_type_others"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(typeImage, 0);
                Grid.SetColumn(typeImage, 0);
                typeImage.Triggers.Add(FileTypeTrigger("Note", "doc_type_note.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_PDF", "doc_type_pdf.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_MicrosoftWord", "doc_type_doc.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_MicrosoftExcel", "doc_type_xls.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_MicrosoftPowerPoint", "doc_type_ppt.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_TextDocument", "doc_type_txt.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_Email", "doc_type_email.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_Image", "doc_type_image.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_Audio", "doc_type_audio.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_Video", "doc_type_video.png"));
                typeImage.Triggers.Add(FileTypeTrigger("FileType_Archive", "doc_type_archive.png"));
                grid.Children.Add(typeImage);

                var titleStack = new StackLayout();
                Grid.SetRow(titleStack, 0);
                Grid.SetColumn(titleStack, 1);

                var titleLabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand };
                // Binds the same Data.Value the image triggers compare, so the label text and the
                // icon describe the same type.
                titleLabel.SetBinding(Label.TextProperty, new Binding("Data.Value"));
                // A dynamic resource, so the label picks up a new style whenever that resource is
                // replaced.
                titleLabel.SetDynamicResource(VisualElement.StyleProperty, "ViewCellHeaderLabelStyle");
                titleStack.Children.Add(titleLabel);
                grid.Children.Add(titleStack);

                var viewCell = new ViewCell { View = grid };
                return viewCell;
            }
        }
    }
}
