/*
 * Holds a grid of documents (rows) against the search keys of one group, built from a dictionary
 * payload, and exposes the visible, sorted and filtered rows as an observable collection for
 * binding. Every row lives in a private list; Sort builds an ordered query over it and Filter
 * refills the collection from that query, so a sort always ends by reapplying the last filter.
 * Each row owns copies of the math-expression keys and evaluates them from its other numeric keys
 * through a shared calculator. A shared manager records each cell's loaded value, queues edited
 * cells for saving, hands the queue out and clears it, and then takes the save result back to
 * either update the originals or requeue the entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Prism.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChatPointX.Models
{

	/// <summary>
	/// The base collection holds only the rows currently shown, while _data_source keeps every row,
	/// so filtering never drops data.
	/// </summary>
	public class KeywordsMatrix : ObservableCollection<KeywordsMatrix.KeywordsMatrixRow>, INotifyPropertyChanged
	{
		private KeywordsMatrixManager _manager;
		private KeywordsMatrixCalculator _calculator;
		/// <summary>
		/// A lazily evaluated query over _data_source that Filter re-enumerates each time. On the
		/// Empty instance it stays null until Sort is given a known key, and while it is null
		/// Filter does nothing.
		/// </summary>
		private IOrderedEnumerable<KeywordsMatrixRow> _ordered_data;

		private bool _busy;
		public bool IsBusy
		{
			get { return _busy; }
			set { _busy = value; OnPropertyChanged(); }
		}
		/// <summary>
		/// Counts the rows handled by the last SetCurrentSearchKey call, so it can serve as a
		/// progress value.
		/// </summary>
		private int _busy_count;
		public int BusyCount
		{
			get { return _busy_count; }
			set { _busy_count = value; OnPropertyChanged(); }
		}

		public SearchKeyGroup SearchKeyGroup { get; set; }
		/// <summary>
		/// Reads _data_source, so rows hidden by the filter but still selected are included.
		/// </summary>
		public IEnumerable<KeywordsMatrixRow> SelectedRows
		{
			get { return _data_source.Where(x => x.Selected); }
		}

		private KeywordsMatrix() { }
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		/// <summary>
		/// Expects d to carry "id", "search_key_group", "seq" and a "files" list, where each file
		/// has its own "search_keys". A passed group must have the same ID as d["id"], or an
		/// ArgumentException is thrown. Rows receive skg rather than SearchKeyGroup, so without skg
		/// they do not stamp a group ID and name onto their keys.
		/// </summary>
		public KeywordsMatrix(Dictionary<string, object> d, SearchKeyGroup skg = null, SearchKey csk = null, List<long> selected_doc_ids = null)
		{
			SearchKeyGroup = skg ?? new SearchKeyGroup(
				Convert.ToInt64(d["id"]),
				Convert.ToString(d["search_key_group"]),
				Convert.ToInt32(d["seq"])
			);

			if (SearchKeyGroup.ID != Convert.ToInt64(d["id"])) { throw new ArgumentException("Invalid Search Key Group"); }

			// Value lists are collected once per key ID, so every row's key with that ID shares
			// one list instance. Math-expression keys are collected as templates that each row
			// copies.
			SearchKeyGroup.ForEach(sk =>
			{
				_key_value_lists.Add(sk.ID, sk.ValueList);
				if (sk.IsMathExpression) { _math_expression_search_keys.Add(sk); }
			});

			_manager = new KeywordsMatrixManager();
			_calculator = new KeywordsMatrixCalculator();

			// Round-tripping through JSON turns whatever d["files"] holds into plain dictionaries
			// that the row constructor can index.
			foreach (Dictionary<string, object> i in JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(d["files"])))
			{
				KeywordsMatrixRow row = new KeywordsMatrixRow(i, skg, csk, _key_value_lists, _math_expression_search_keys, _calculator, _manager);
				// A row is selected only when its document ID is in selected_doc_ids; a null list
				// leaves all rows unselected.
				row.Selected = selected_doc_ids != null ? selected_doc_ids.Contains(row.Document.ID) : false;
				this.Add(row);
				_data_source.Add(row);
			}

			// The initial order is by document name ascending, so Filter works before any Sort
			// call.
			_ordered_data = _data_source.OrderBy(x => x.Document.Name);
			// Shows visible rows by keys; for example, 12 files and 5 keys give "(12x5)".
			DisplaySize = $"({this.Count}x{SearchKeyGroup.Count})";
		}

		/// <summary>
		/// Walks a snapshot of the visible rows, so the collection can change during the awaits.
		/// IsBusy is raised only for math-expression keys. After cancellation, BusyCount stops
		/// advancing and IsBusy is left as it was.
		/// </summary>
		public async Task SetCurrentSearchKey(SearchKey csk, CancellationToken ctoken)
		{
			BusyCount = 0; IsBusy = csk.IsMathExpression;
			foreach (var x in this.ToList()) { if (!ctoken.IsCancellationRequested) { await x.SetCurrentSearchKey(csk, ctoken); } if (!ctoken.IsCancellationRequested) { BusyCount += 1; } }
			if (!ctoken.IsCancellationRequested) { IsBusy = false; }
		}
		/// <summary>
		/// Replaces the math-expression key copies in visible rows only.
		/// </summary>
		public void UpdateMathematicalExpression(List<SearchKey> math_expression_search_keys)
		{
			this.ForEach(x => x.UpdateMathematicalExpression(math_expression_search_keys));
		}

		private Dictionary<long, ObservableCollection<KeyValueItem>> _key_value_lists = new Dictionary<long, ObservableCollection<KeyValueItem>>();
		private List<SearchKey> _math_expression_search_keys = new List<SearchKey>();

		private List<KeywordsMatrixRow> _data_source = new List<KeywordsMatrixRow>();

		private string _document_filter = string.Empty;
		private string _key_filter = string.Empty;
		private string _sort_key = string.Empty;
		private bool _sort_asc = true;

		private string _display_size = string.Empty;
		public string DisplaySize
		{
			get { return _display_size; }
			set { _display_size = value; OnPropertyChanged(); }
		}
		/// <summary>
		/// Unlike the constructor, this tolerates a null SearchKeyGroup by counting it as 0 keys.
		/// </summary>
		public void RefreshDisplaySize()
		{
			int filesCount = this.Count;
			int sk_groupCount = this.SearchKeyGroup == null ? 0 : this.SearchKeyGroup.Count;
			DisplaySize = $"({filesCount}x{sk_groupCount})";
		}

		/// <summary>
		/// Affects only visible rows.
		/// </summary>
		public void SelectAllRows()
		{
			this.ForEach(x => x.Selected = true);
		}
		public void UnselectAllRows()
		{
			this.ForEach(x => x.Selected = false);
		}

		/// <summary>
		/// An unknown key keeps the previous order but still stores the key and direction. The
		/// collection is then rebuilt and the stored filter reapplied.
		/// </summary>
		public void Sort(string key, bool asc = true)
		{
			_sort_key = key; _sort_asc = asc;

			switch (key)
			{
				case "Document.Name":
					if (asc) { _ordered_data = _data_source.OrderBy(x => x.Document.Name); }
					else { _ordered_data = _data_source.OrderByDescending(x => x.Document.Name); }
					break;
				case "Document.UploadedTime":
					if (asc) { _ordered_data = _data_source.OrderBy(x => x.Document.UploadedTime); }
					else { _ordered_data = _data_source.OrderByDescending(x => x.Document.UploadedTime); }
					break;
				case "CurrentSearchKey.Value":
					// The ordering kind is taken from the first row's current key alone. Numeric
					// and math keys compare as doubles, and unparsable values map to
					// Double.MaxValue ascending and Double.MinValue descending, so they land last
					// either way. For example, "3", "n/a", "1" sort ascending as 1, 3, n/a and
					// descending as 3, 1, n/a.
					if (_data_source.Count > 0 && (_data_source[0].CurrentSearchKey.IsNumeric || _data_source[0].CurrentSearchKey.IsMathExpression))
					{
						if (asc) { _ordered_data = _data_source.OrderBy(x => { Double v = 0; if (Double.TryParse(x.CurrentSearchKey.Value, out v)) { return v; } else { return Double.MaxValue; } }); }
						else { _ordered_data = _data_source.OrderByDescending(x => { Double v = 0; if (Double.TryParse(x.CurrentSearchKey.Value, out v)) { return v; } else { return Double.MinValue; } }); }
					}
					else if (_data_source.Count > 0 && _data_source[0].CurrentSearchKey.IsRelationType)
					{
						// Relation keys sort by the related text instead of the stored Value.
						if (asc) { _ordered_data = _data_source.OrderBy(x => x.CurrentSearchKey.RelationValue); }
						else { _ordered_data = _data_source.OrderByDescending(x => x.CurrentSearchKey.RelationValue); }
					}
					else
					{
						if (asc) { _ordered_data = _data_source.OrderBy(x => x.CurrentSearchKey.Value); }
						else { _ordered_data = _data_source.OrderByDescending(x => x.CurrentSearchKey.Value); }
					}
					break;
				default: break;
			}
			// Rebuilds the full ordered list; Filter then clears and refills it, so the net result
			// is both ordered and filtered.
			if (_ordered_data != null) { this.Clear(); foreach (var d in _ordered_data) { this.Add(d); } }
			Filter(_document_filter, _key_filter);
		}
		/// <summary>
		/// The filter texts are stored only when an order exists. Both tests are case-insensitive
		/// substring matches, and a row must pass both. The document filter matches name, folder
		/// path or uploader; the key filter matches the current key's value or relation value. A
		/// blank or whitespace filter lets every row through.
		/// </summary>
		public void Filter(string document_filter, string key_filter)
		{
			if (_ordered_data != null)
			{
				this.Clear();
				_document_filter = document_filter; _key_filter = key_filter;
				foreach (var d in _ordered_data)
				{
					if (!String.IsNullOrWhiteSpace(document_filter))
					{
						if (
							!d.Document.Name.Contains(document_filter, StringComparison.OrdinalIgnoreCase) &&
							!d.Document.FolderPath.Contains(document_filter, StringComparison.OrdinalIgnoreCase) &&
							!d.Document.UploadedBy.Contains(document_filter, StringComparison.OrdinalIgnoreCase)
						) { continue; }
					}
					if (!String.IsNullOrWhiteSpace(key_filter))
					{
						if (
							!d.CurrentSearchKey.Value.Contains(key_filter, StringComparison.OrdinalIgnoreCase) &&
							!d.CurrentSearchKey.RelationValue.Contains(key_filter, StringComparison.OrdinalIgnoreCase)
						) { continue; }
					}

					this.Add(d);
				}
			}
		}


		/// <summary>
		/// Hands over the pending edits and empties the queue. The outcome is meant to come back
		/// through FeedbackSaveResultToMatrix with the same map.
		/// </summary>
		public Dictionary<long, Dictionary<long, object>> GetChangedMatrixElements()
		{
			if (_manager != null) { return _manager.GetSearchKeyValuesSavingMap(); }
			else { return new Dictionary<long, Dictionary<long, object>>(); }
		}
		/// <summary>
		/// Clears the row's math results first, so they are recomputed from the edited inputs the
		/// next time the key is shown. Returns true only when the current key's value differs from
		/// its loaded value and was queued.
		/// </summary>
		public bool Saving(KeywordsMatrixRow row)
		{
			if (_manager != null && row != null)
			{
				row.MathematicalExpressionSearchKeys.ForEach(x => x.IsMathExpressionCalculated = false);
				return _manager.SetSearchKeyValuesSavingMap(row);
			}
			return false;
		}
		public string GetSearchKeyOldValue(long document_id, long search_key_id)
		{
			if (_manager != null) { return _manager.GetSearchKeyOldValue(document_id, search_key_id); }
			else { return string.Empty; }
		}
		public string GetSearchKeyOldRelationValue(long document_id, long search_key_id)
		{
			if (_manager != null) { return _manager.GetSearchKeyOldRelationValue(document_id, search_key_id); }
			else { return string.Empty; }
		}
		/// <summary>
		/// On success, the saved values become the new originals. On failure, they go back into the
		/// queue without overwriting any newer edit to the same cell.
		/// </summary>
		public void FeedbackSaveResultToMatrix(Dictionary<long, Dictionary<long, object>> values, bool success = true)
		{
			if (_manager != null)
			{
				if (success) { _manager.RefreshSearchKeyValuesOldMapOnSuccess(values); }
				else { _manager.RefreshSearchKeyValuesSavingMapOnFailure(values); }
			}
		}

		/// <summary>
		/// Uses visible rows, and only the selected ones when is_selective is true. Returns 0 when
		/// there is no calculator.
		/// </summary>
		public async Task<Double> Calculate(string key, bool is_selective = true)
		{
			if (_calculator != null)
			{
				List<Double> numbers = GetSearchKeyNumericValuesForCalculation(is_selective);
				return await _calculator.Calculate(key, numbers);
			}
			return 0;
		}
		/// <summary>
		/// Defaults to all visible rows, unlike Calculate. The tasks come from a lazy iterator, so
		/// each enumeration starts a fresh set of calculations.
		/// </summary>
		public IEnumerable<Task<KeyValueItem>> GetAllCalculationResults(bool is_selective = false)
		{
			if (_calculator != null)
			{
				List<Double> numbers = GetSearchKeyNumericValuesForCalculation(is_selective);
				return _calculator.GetAllCalculationResults(numbers);
			}
			return new List<Task<KeyValueItem>>();
		}

		/// <summary>
		/// Blank values count as 0, so "4", "", "2.5" give [4, 0, 2.5]. Any non-numeric value
		/// empties the list and stops, so "4", "x" give []. Reaching a row whose current key is a
		/// relation type stops collecting and keeps what was gathered so far.
		/// </summary>
		private List<Double> GetSearchKeyNumericValuesForCalculation(bool is_selective = false)
		{
			List<Double> numbers = new List<Double>();
			foreach (KeywordsMatrixRow row in this)
			{
				if (!is_selective || row.Selected)
				{
					Double d = 0;
					if (row.CurrentSearchKey.IsRelationType) { break; }
					if (String.IsNullOrWhiteSpace(row.CurrentSearchKey.Value)) { numbers.Add(0); }
					else if (Double.TryParse(row.CurrentSearchKey.Value, out d)) { numbers.Add(d); }
					else { numbers.Clear(); break; }
				}
			}
			return numbers;
		}
		/// <summary>
		/// Counts over visible rows, keyed by value, relation value and thumbnail; two rows linking
		/// to the same file give a count of 2. With count_all, every relation key in each row is
		/// counted and ssk plays no part in matching. Blank values are skipped.
		/// </summary>
		public Dictionary<ValueTuple<string, string, string>, int> CountKeywordsMatrixRelationship(SearchKey ssk, bool count_all = false)
		{
			Dictionary<ValueTuple<string, string, string>, int> counter = new Dictionary<ValueTuple<string, string, string>, int>();
			foreach (KeywordsMatrixRow row in this)
			{
				var sks = row.SearchKeys.Where(x => x.ID == ssk.ID);
				if (count_all)
				{
					sks = row.SearchKeys.Where(x => x.IsRelationType == true);
				}
				foreach (SearchKey sk in sks)
				{
					if (sk.IsRelationType && !String.IsNullOrWhiteSpace(sk.Value))
					{
						ValueTuple<string, string, string> key = new ValueTuple<string, string, string>(sk.Value, sk.RelationValue, sk.RelationThumbnail);
						if (!counter.ContainsKey(key)) { counter.Add(key, 1); }
						else { counter[key] += 1; }
					}
				}
			}
			return counter;
		}

		/// <summary>
		/// An instance with no rows, group, manager or calculator. The null checks in the save and
		/// calculation methods make those return empty or zero results for it.
		/// </summary>
		public static KeywordsMatrix Empty = new KeywordsMatrix();
		/// <summary>
		/// One document row: its document, its search-key cells and the key currently displayed.
		/// The manager and calculator are shared with the matrix and every other row.
		/// </summary>
		public class KeywordsMatrixRow : BindableBase
		{
			private KeywordsMatrixManager _manager;
			private KeywordsMatrixCalculator _calculator;
			private SearchKey _current_search_key;
			private bool _selected;

			public Document Document { get; set; }
			public ObservableCollection<SearchKey> SearchKeys { get; set; }
			/// <summary>
			/// Per-row copies of the group's math-expression keys, which are also present in
			/// SearchKeys.
			/// </summary>
			public List<SearchKey> MathematicalExpressionSearchKeys { get; set; }

			public SearchKey CurrentSearchKey { get { return _current_search_key; } set { SetProperty(ref _current_search_key, value); } }
			public bool Selected { get { return _selected; } set { SetProperty(ref _selected, value); } }

			/// <summary>
			/// Each key is registered in the manager's original-value map as it is built, and later
			/// change detection compares against that map. With no keys, CurrentSearchKey stays
			/// null. The current key is set by blocking on SetCurrentSearchKey with
			/// CancellationToken.None, which makes any math calculation run inline.
			/// </summary>
			public KeywordsMatrixRow(
				Dictionary<string, object> d,
				SearchKeyGroup skg,
				SearchKey csk,
				Dictionary<long, ObservableCollection<KeyValueItem>> key_value_lists,
				List<SearchKey> math_expression_search_keys,
				KeywordsMatrixCalculator calculator,
				KeywordsMatrixManager manager
			)
			{
				_manager = manager;
				_calculator = calculator;

				Document = new Document("file", d);

				ObservableCollection<SearchKey> search_keys = new ObservableCollection<SearchKey>();
				foreach (Dictionary<string, object> k in JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(JsonConvert.SerializeObject(d["search_keys"])))
				{
					SearchKey search_key = new SearchKey(k, Convert.ToString(k["search_value"]));
					search_key.SetFileRelations(Convert.ToString(k["r_filename"]), Convert.ToString(k["r_filetype"]), Convert.ToString(Document.FolderUserID), Convert.ToString(k["r_physical_filename"]), Convert.ToInt64(k["r_folder_id"]));
					// Shares the matrix-wide value list for this key ID instead of keeping one
					// list per row.
					if (key_value_lists.ContainsKey(search_key.ID)) { search_key.ValueList = key_value_lists[search_key.ID]; search_key.SetSelectedItem(); }

					if (skg != null) { search_key.SearchKeyGroupID = skg.ID; search_key.SearchKeyGroupName = skg.GroupName; }

					_manager.SetSearchKeyValuesOldMap(this, search_key);
					search_keys.Add(search_key);
				}
				SearchKeys = search_keys;

				// Math keys are appended after the loaded keys, so their argument positions come
				// after the stored keys.
				UpdateMathematicalExpression(math_expression_search_keys);

				if (SearchKeys.Count > 0) { SetCurrentSearchKey(csk, CancellationToken.None).GetAwaiter().GetResult(); }
			}

			/// <summary>
			/// Removes earlier copies before adding new ones, so repeated calls do not duplicate
			/// keys. Each copy takes only ID, Key, Value and Format from its template, so every row
			/// computes its own result.
			/// </summary>
			public void UpdateMathematicalExpression(List<SearchKey> math_expression_search_keys)
			{
				foreach (SearchKey x in SearchKeys.Where(x => x.IsMathExpression).ToList()) { SearchKeys.Remove(x); }
				MathematicalExpressionSearchKeys = new List<SearchKey>();
				math_expression_search_keys.ForEach(sk =>
				{
					SearchKey meq_expression = new SearchKey();
					meq_expression.IsMathExpression = true;
					meq_expression.ID = sk.ID;
					meq_expression.Key = sk.Key;
					meq_expression.Value = sk.Value;
					meq_expression.Format = sk.Format;
					SearchKeys.Add(meq_expression);
					MathematicalExpressionSearchKeys.Add(meq_expression);
				});
			}

			/// <summary>
			/// Picks the key whose ID matches csk. If csk is null or not exactly one key matches,
			/// it falls back to the first key. Exceptions, including cancellation and an empty
			/// SearchKeys, are swallowed, leaving CurrentSearchKey unchanged.
			/// </summary>
			public async Task SetCurrentSearchKey(SearchKey csk, CancellationToken ctoken)
			{
				try
				{
					if (csk != null)
					{
						var search_keys = SearchKeys.Where(x => x.ID == csk.ID);
						if (search_keys.Count() == 1)
						{
							var current_search_key = search_keys.First();
							// A math key is evaluated only once, until Saving clears
							// IsMathExpressionCalculated.
							if (current_search_key.IsMathExpression && !current_search_key.IsMathExpressionCalculated && _calculator != null)
							{
								var args_list = new List<org.mariuszgromada.math.mxparser.Argument>();
								// Arguments are numbered by position in SearchKeys, and skipped
								// keys still advance the count, so Format refers to keys by
								// position. Values "3", "abc", "2.5" yield x1=3 and x3=2.5 with no
								// x2. Relation keys are left out even when numeric.
								Int32 i = 1;
								foreach (var x in SearchKeys)
								{
									Double v = 0;
									if (Double.TryParse(x.Value, out v) && !x.IsRelationType)
									{
										// The round-trip format with invariant culture keeps full
										// precision and a dot separator whatever the device
										// locale.
										args_list.Add(new org.mariuszgromada.math.mxparser.Argument(String.Format("x{0}={1}", i, v.ToString("R", CultureInfo.InvariantCulture))));
									}
									i++;
								}

								// Without a real token (the constructor path), the calculation
								// runs inline; otherwise it runs on the thread pool. Results are
								// rounded to two places away from zero, so 7.125 becomes 7.13.
								if (ctoken == CancellationToken.None)
								{
									Double r = System.Math.Round(_calculator.CalculateMathExpression(current_search_key.Format, args_list.ToArray()), 2, MidpointRounding.AwayFromZero);
									current_search_key.Value = r.ToString();
									current_search_key.IsMathExpressionCalculated = true;
								}
								else
								{
									await Task.Run(() => { Double r = System.Math.Round(_calculator.CalculateMathExpression(current_search_key.Format, args_list.ToArray()), 2, MidpointRounding.AwayFromZero); current_search_key.Value = r.ToString(); current_search_key.IsMathExpressionCalculated = true; }, ctoken);
								}

							}
							// Throwing here jumps to the catch, so a cancelled switch leaves the
							// previous key shown.
							ctoken.ThrowIfCancellationRequested();
							if (!ctoken.IsCancellationRequested) { CurrentSearchKey = current_search_key; }
						}
						else
						{
							ctoken.ThrowIfCancellationRequested();
							if (!ctoken.IsCancellationRequested) { CurrentSearchKey = SearchKeys[0]; }
						}
					}
					else
					{
						ctoken.ThrowIfCancellationRequested();
						if (!ctoken.IsCancellationRequested) { CurrentSearchKey = SearchKeys[0]; }
					}

					// Combo keys resync their selected item after the switch.
					if (CurrentSearchKey != null && CurrentSearchKey.IsComboType) { CurrentSearchKey.SetSelectedItem(); }
				}
				catch (OperationCanceledException) { }
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Computes aggregate statistics over a list of numbers and evaluates math-expression
		/// cells, both through mxparser expressions.
		/// </summary>
		public class KeywordsMatrixCalculator
		{
			/// <summary>
			/// Each key is written as the function name into the expression text, and each value is
			/// the localized label shown to the user.
			/// </summary>
			public List<KeyValueItem> SupportedCalculations = new List<KeyValueItem>()
			{
				new KeyValueItem("max", i18n.AppResources.Maximum),
				new KeyValueItem("min", i18n.AppResources.Minimum),
				new KeyValueItem("add", i18n.AppResources.Summation),
				new KeyValueItem("mean", i18n.AppResources.Average),
				new KeyValueItem("med", i18n.AppResources.Median),
				new KeyValueItem("mode", i18n.AppResources.Mode),
				new KeyValueItem("var", i18n.AppResources.Variance),
				new KeyValueItem("std", i18n.AppResources.Standard_Deviation),
			};

			/// <summary>
			/// Builds text such as "mean(1.5,2,3)" and evaluates it on the thread pool. Round-trip
			/// invariant formatting ensures a comma decimal separator cannot split a value.
			/// </summary>
			public async Task<Double> Calculate(string key, List<Double> numbers)
			{
				Double cal_result = 0;
				await Task.Run(() =>
				{
					string n = string.Join(",", numbers.Select(x => x.ToString("R", CultureInfo.InvariantCulture)));
					var exp = new org.mariuszgromada.math.mxparser.Expression(String.Format("{0}({1})", key, n));
					var r = exp.calculate();
					cal_result = r;
				});
				return cal_result;
			}
			/// <summary>
			/// Pairs the label with the result rounded to two places.
			/// </summary>
			public async Task<KeyValueItem> CalculateAsKeyValueItem(KeyValueItem item, List<Double> numbers)
			{
				Double d = await Calculate(item.Key, numbers);
				return new KeyValueItem(item.Value, System.Math.Round(d, 2, MidpointRounding.AwayFromZero).ToString());
			}
			public IEnumerable<Task<KeyValueItem>> GetAllCalculationResults(List<Double> numbers)
			{
				foreach (var item in SupportedCalculations) { yield return CalculateAsKeyValueItem(item, numbers); }
			}
			public Double CalculateMathExpression(string math_exp, org.mariuszgromada.math.mxparser.Argument[] args)
			{
				var exp = new org.mariuszgromada.math.mxparser.Expression(math_exp, args);
				var r = exp.calculate();
				return r;
			}
		}
		/// <summary>
		/// For each document ID, then each search key ID, stores a snapshot object of row, key,
		/// value and relation value. The old map holds loaded or last saved values; the saving map
		/// is the queue of edits waiting to be sent and is guarded by a lock on itself.
		/// </summary>
		public class KeywordsMatrixManager
		{
			Dictionary<long, Dictionary<long, object>> SearchKeyValuesOldMap = new Dictionary<long, Dictionary<long, object>>();
			Dictionary<long, Dictionary<long, object>> SearchKeyValuesSavingMap = new Dictionary<long, Dictionary<long, object>>();


			/// <summary>
			/// Only the row's current key is compared.
			/// </summary>
			public bool SetSearchKeyValuesSavingMap(KeywordsMatrixRow row)
			{
				Document doc = row.Document;
				SearchKey sk = row.CurrentSearchKey;

				var old_value = this.GetSearchKeyOldValue(doc.ID, sk.ID);

				bool is_changed = false;
				// On Android, date cells whose text differs are parsed to compare the actual
				// dates, trying general parsing and then the yyyy-MM-dd form for either side; if
				// every attempt fails, the cell counts as changed. On both platforms, a blank side
				// counts as a change whenever the text differs.
				if (Device.RuntimePlatform == Device.Android)
				{
					is_changed = old_value != sk.Value && (!sk.IsDateType || String.IsNullOrWhiteSpace(old_value) || String.IsNullOrWhiteSpace(sk.Value));
					if (sk.IsDateType && old_value != sk.Value && !is_changed)
					{
						bool changed = false;
						try { changed = DateTime.Parse(old_value) != DateTime.Parse(sk.Value); }
						catch
						{
							try { changed = DateTime.ParseExact(old_value, "yyyy-MM-dd", null) != DateTime.Parse(sk.Value); }
							catch
							{
								try { changed = DateTime.ParseExact(old_value, "yyyy-MM-dd", null) != DateTime.ParseExact(sk.Value, "yyyy-MM-dd", null); }
								catch { changed = true; }
							}
						}

						is_changed = changed;
					}
				}
				else
				{
					// Here both date texts go straight to DateTime.Parse, and a parse exception
					// propagates to the caller.
					is_changed = old_value != sk.Value && (!sk.IsDateType || String.IsNullOrWhiteSpace(old_value) || String.IsNullOrWhiteSpace(sk.Value) || (DateTime.Parse(old_value) != DateTime.Parse(sk.Value)));
				}

				if (is_changed)
				{
					// Queuing the same cell again overwrites its earlier entry, so only the latest
					// value is sent.
					lock (SearchKeyValuesSavingMap)
					{
						if (SearchKeyValuesSavingMap.ContainsKey(doc.ID))
						{
							SearchKeyValuesSavingMap[doc.ID][sk.ID] = new { row, sk, sk.Value, sk.RelationValue };
						}
						else
						{
							Dictionary<long, dynamic> new_dict = new Dictionary<long, dynamic>();
							new_dict[sk.ID] = new { row, sk, sk.Value, sk.RelationValue };
							SearchKeyValuesSavingMap.Add(doc.ID, new_dict);
						}
					}
					return true;
				}
				return false;
			}
			public Dictionary<long, Dictionary<long, object>> GetSearchKeyValuesSavingMap()
			{
				Dictionary<long, Dictionary<long, object>> map = new Dictionary<long, Dictionary<long, object>>();
				lock (SearchKeyValuesSavingMap)
				{
					// Copies the outer dictionary and clears the queue under one lock, so an edit
					// lands either in the returned map or in the next one. The inner dictionaries
					// now belong only to the copy.
					map = new Dictionary<long, Dictionary<long, object>>(SearchKeyValuesSavingMap);
					SearchKeyValuesSavingMap.Clear();
				}
				return map;
			}

			public void SetSearchKeyValuesOldMap(KeywordsMatrixRow row, SearchKey sk)
			{
				Document doc = row.Document;
				if (SearchKeyValuesOldMap.ContainsKey(doc.ID))
				{
					SearchKeyValuesOldMap[doc.ID][sk.ID] = new { row, sk, sk.Value, sk.RelationValue };
				}
				else
				{
					Dictionary<long, dynamic> new_dict = new Dictionary<long, dynamic>();
					new_dict[sk.ID] = new { row, sk, sk.Value, sk.RelationValue };
					SearchKeyValuesOldMap.Add(doc.ID, new_dict);
				}
			}
			/// <summary>
			/// Reads the snapshot's Value through dynamic, so entries must be objects with a Value
			/// member. A missing document or key gives an empty string.
			/// </summary>
			public string GetSearchKeyOldValue(long document_id, long search_key_id)
			{
				if (SearchKeyValuesOldMap.ContainsKey(document_id) && SearchKeyValuesOldMap[document_id].ContainsKey(search_key_id))
				{
					return ((dynamic)SearchKeyValuesOldMap[document_id][search_key_id]).Value;
				}
				return string.Empty;
			}
			public string GetSearchKeyOldRelationValue(long document_id, long search_key_id)
			{
				if (SearchKeyValuesOldMap.ContainsKey(document_id) && SearchKeyValuesOldMap[document_id].ContainsKey(search_key_id))
				{
					return ((dynamic)SearchKeyValuesOldMap[document_id][search_key_id]).RelationValue;
				}
				return string.Empty;
			}

			/// <summary>
			/// Cells queued again since the snapshot are kept, so a newer edit is not replaced by
			/// the failed older one.
			/// </summary>
			public void RefreshSearchKeyValuesSavingMapOnFailure(Dictionary<long, Dictionary<long, object>> values)
			{
				lock (SearchKeyValuesSavingMap)
				{
					foreach (KeyValuePair<long, Dictionary<long, object>> doc in values)
					{
						foreach (KeyValuePair<long, object> i in doc.Value)
						{
							if (SearchKeyValuesSavingMap.ContainsKey(doc.Key))
							{
								if (!SearchKeyValuesSavingMap[doc.Key].ContainsKey(i.Key)) { SearchKeyValuesSavingMap[doc.Key][i.Key] = i.Value; }
							}
							else
							{
								Dictionary<long, object> new_dict = new Dictionary<long, object>();
								new_dict[i.Key] = i.Value;
								SearchKeyValuesSavingMap.Add(doc.Key, new_dict);
							}
						}
					}
				}
			}
			/// <summary>
			/// Replaces the originals with the saved snapshots, which carry the same Value and
			/// RelationValue members the getters read. Every document ID in values must already
			/// exist in the old map, or the indexer throws KeyNotFoundException; a new key ID under
			/// it is simply added.
			/// </summary>
			public void RefreshSearchKeyValuesOldMapOnSuccess(Dictionary<long, Dictionary<long, object>> values)
			{
				foreach (KeyValuePair<long, Dictionary<long, object>> doc in values)
				{
					foreach (KeyValuePair<long, object> i in doc.Value)
					{
						SearchKeyValuesOldMap[doc.Key][i.Key] = i.Value;
					}
				}
			}

		}

	}

}
