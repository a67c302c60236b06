/*
 * Part of the document search result view model that loads the first page of results and toggles
 * the temporary-save flag on files. SearchFile fetches results, unpacks the Result table and total
 * count, then reapplies the filter. SetArchOnFile sends the flag change and, on success, re-runs
 * SearchFile. Destroy detaches the download event handlers.
 */
using Newtonsoft.Json;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChatPointX.Services;
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;
using ChatPointX.Models;
using ChatPointX.Events;
using Microsoft.CSharp.RuntimeBinder;

namespace ChatPointX.ViewModels {
	/// <summary>
	/// Used by SearchDocumentResultPage.
	/// </summary>
	public partial class SearchDocumentResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible {
		private async Task SearchFile(bool cache_renew = false) {
			try {
				dynamic results = await api_service.SearchFiles(SearchCriteria, SortBy, SortAsc, 1, SEARCH_RESULT_LIMIT, cache_renew);

				// sessionが削除された場合にはログアウトさせる。
				if (results != null) {
					Dictionary<string, Dictionary<string, object>> dict_results = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(results);
					// The Table value arrives as a plain object, so it is serialized back to JSON
					// and read again as a list of row dictionaries.
					file_list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(dict_results["Result"]["Table"]));
					// TotRec is kept apart from file_list, which only holds the page-1 rows
					// requested up to SEARCH_RESULT_LIMIT.
					total_search_records_count = Convert.ToInt64(dict_results["Result"]["TotRec"]);
					ApplyFilter();
					// IsLoading is cleared here and again in finally, so a logout or an exception
					// also clears it.
					IsLoading = false;
				} else {
					Common.Logout(_navigationService, "", false);
				}
			} catch (Exception e) {
				Common.HandleCommonException(e, _pageDialogService);
			} finally {
				IsLoading = false;
			}
		}
		/**
         * 仮保存の有効・無効を制御する。
         */
		private async Task SetArchOnFile(List<long> file_ids, bool arch_on) {
			try {
				dynamic results = await api_service.SetArchOnFile(file_ids, arch_on);

				// sessionが削除された場合にはログアウトさせる。
				if (results != null) {
					Dictionary<string, Dictionary<string, object>> dict_results = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(results);

					if (Convert.ToBoolean(dict_results["Result"]["success"])) {
						// cache_renew is true here so the refreshed search is not served from a
						// cached result taken before the change.
						await SearchFile(true);
					}
				} else {
					Common.Logout(_navigationService, "", false);
				}
			} catch (Exception e) {
				Common.HandleCommonException(e, _pageDialogService);
			}
		}

		void IDestructible.Destroy() {
			// Unsubscribing stops the download service from holding and calling back into this
			// destroyed view model.
			_downloadService.OnFileDownloaded -= OnFileDownloaded;
			_downloadService.OnFileDownloadProgressChanged -= OnFileDownloadProgressChanged;
			SearchCriteria = null;
		}

		~SearchDocumentResultPageViewModel() {
		}
	}
}
