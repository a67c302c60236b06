/*
 * Rebuilds the page's displayed file list from file_list whenever the filter or sort settings
 * change. Entries are kept when the trimmed filter term appears case-insensitively in their
 * filename, folder_name or username, then optionally sorted by name, size or upload time. Each
 * kept entry is wrapped as a Selectable Document, and its earlier selection is carried over from
 * selected_file_ids. Finally the method replaces selected_file_ids, SelectedItems,
 * filtered_file_ids and Items together.
 */
using ChatPointX.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace ChatPointX.ViewModels
{
    public partial class SearchDocumentResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        private void ApplyFilter()
        {
            ObservableCollection<Selectable<Document>> selectables = new ObservableCollection<Selectable<Document>>();
            List<Dictionary<string, dynamic>> current_file_list = new List<Dictionary<string, dynamic>>();

            // An empty or whitespace-only term hides the filter and reuses the same list object,
            // so any sort below reorders file_list itself.
            if (FilterTerm.Trim() == string.Empty)
            {
                ShowFilter = false;
                current_file_list = file_list;
            }

            else
            {
                // The term is trimmed and lowercased, so "  Rep " matches a filename like
                // "Q1_report.pdf".
                current_file_list = file_list.FindAll(d => (d["filename"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower()) || d["folder_name"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower()) || d["username"].ToString().ToLower().Contains(FilterTerm.Trim().ToLower())));
            }

            // The size check uses the unfiltered file_list, so a large result set stays in its
            // stored order even when the filter leaves only a few entries.
            if (file_list.Count < SEARCH_RESULT_LIMIT)
            {
                if (SortAsc)
                {
                    // Any SortBy value other than these three leaves the list unsorted.
                    if (SortBy == SortTerm.FILE_NAME)
                    {
                        current_file_list.Sort(delegate (Dictionary<string, dynamic> x, Dictionary<string, dynamic> y)
                        {
                            return (x["filename"].CompareTo(y["filename"]));
                        });
                    }
                    else if (SortBy == SortTerm.FILE_SIZE)
                    {
                        current_file_list.Sort(delegate (Dictionary<string, dynamic> x, Dictionary<string, dynamic> y)
                        {
                            return (x["filesize"].CompareTo(y["filesize"]));
                        });
                    }
                    else if (SortBy == SortTerm.UPLOAD_TIME)
                    {
                        current_file_list.Sort(delegate (Dictionary<string, dynamic> x, Dictionary<string, dynamic> y)
                        {
                            return (x["last_uploadtime"].CompareTo(y["last_uploadtime"]));
                        });
                    }
                }
                else
                {
                    // Descending order comes from swapping x and y in the same comparisons.
                    if (SortBy == SortTerm.FILE_NAME)
                    {
                        current_file_list.Sort(delegate (Dictionary<string, dynamic> x, Dictionary<string, dynamic> y)
                        {
                            return (y["filename"].CompareTo(x["filename"]));
                        });
                    }
                    else if (SortBy == SortTerm.FILE_SIZE)
                    {
                        current_file_list.Sort(delegate (Dictionary<string, dynamic> x, Dictionary<string, dynamic> y)
                        {
                            return (y["filesize"].CompareTo(x["filesize"]));
                        });
                    }
                    else if (SortBy == SortTerm.UPLOAD_TIME)
                    {
                        current_file_list.Sort(delegate (Dictionary<string, dynamic> x, Dictionary<string, dynamic> y)
                        {
                            return (y["last_uploadtime"].CompareTo(x["last_uploadtime"]));
                        });
                    }
                }
            }

            ObservableCollection<Selectable<Document>> selected = new ObservableCollection<Selectable<Document>>();
            List<long> selected_ids = new List<long>();

            if (current_file_list.Count > 0)
            {
                IsFileNotFound = false;

                foreach (var item in current_file_list)
                {
                    var data = new Document("file", item, new ContactTarget(item));
                    // A selection survives only if its entry passes the filter.
                    var isSelected = selected_file_ids.Contains(data.ID);

                    // UpdateSelectedItems is handed to each wrapper as its callback.
                    var selectable = new Selectable<Document>(data, isSelected, UpdateSelectedItems);
                    selectables.Add(selectable);

                    if (isSelected)
                    {
                        selected.Add(selectable);
                        selected_ids.Add(data.ID);
                    }
                }
            }
            else
            {
                // With no matches, every collection below ends up empty.
                IsFileNotFound = true;
            }

            // IDs filtered out are dropped from the selection. For example, selected IDs {5, 9}
            // with only 5 still shown become {5}.
            selected_file_ids = selected_ids;

            SelectedItems = selected;
            // IDs follow the displayed, sorted order.
            filtered_file_ids = selectables.Select(x => x.Data.ID);
            Items = selectables;
        }
    }
}
