/*
 * Keeps an undo history of keyword value edits, with one stack for each document and search key
 * pair. Callers build a log entry from a matrix row and a search key, then push it. Later they pop
 * the newest entry for a given pair. GetSearchKeyHistory lists the newest entry of each pair along
 * with its stack depth, without removing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChatPointX.Models
{
    public class KeywordsMatrixHistory
    {
        /// <summary>
        /// The outer key is the document ID and the inner key is the search key ID. Both levels are
        /// created on first push and never removed, even after pops empty a stack.
        /// </summary>
        private Dictionary<long, Dictionary<long, Stack<KeywordsMatrixHistoryLog>>> SearchKeyUpdateLogStack = new Dictionary<long, Dictionary<long, Stack<KeywordsMatrixHistoryLog>>>();

        public class KeywordsMatrixHistoryLog
        {
            public long DocumentID { get; set; }
            public string DocumentName { get; set; }
            public string DocumentPath { get; set; }
            public string DocumentImageSource { get; set; }
            public long SearchKeyGroupID { get; set; }
            public string SearchKeyGroupName { get; set; }
            public long SearchKeyID { get; set; }
            public string SearchKeyName { get; set; }
            public string SearchKeyOldValue { get; set; }
            public string SearchKeyNewValue { get; set; }
            public string SearchKeyUndoValue { get; set; }
            public DateTime LogTime { get; set; }
            public string LogTimeDisplay { get; set; }
            public int DocumentLogCount { get; set; }

            public KeywordsMatrixHistoryLog()
            {

            }

            /// <summary>
            /// Copies the document and key details, so the entry stays readable without the row.
            /// The old, new and undo values are stored as given, and the entry is stamped with the
            /// local time.
            /// </summary>
            public KeywordsMatrixHistoryLog(KeywordsMatrix.KeywordsMatrixRow row, SearchKey sk, string old_value, string new_value, string undo_value)
            {
                DocumentID = row.Document.ID;
                DocumentName = row.Document.Name;
                DocumentPath = row.Document.FolderPath;
                DocumentImageSource = row.Document.ImageSource;
                SearchKeyGroupID = sk.SearchKeyGroupID;
                SearchKeyGroupName = sk.SearchKeyGroupName;
                SearchKeyID = sk.ID;
                SearchKeyName = sk.Key;
                SearchKeyOldValue = old_value;
                SearchKeyNewValue = new_value;
                SearchKeyUndoValue = undo_value;
                LogTime = DateTime.Now;
                // HH gives a 24-hour clock, so five past two in the afternoon shows as 14:05:00.
                LogTimeDisplay = LogTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Creates the document and key levels on demand before pushing, so the newest edit for a
        /// pair is the first one popped.
        /// </summary>
        public void PushSearcKeyUpdateLog(KeywordsMatrixHistoryLog log)
        {
            if (!SearchKeyUpdateLogStack.ContainsKey(log.DocumentID))
            {
                SearchKeyUpdateLogStack.Add(log.DocumentID, new Dictionary<long, Stack<KeywordsMatrixHistoryLog>>());
            }
            if (!SearchKeyUpdateLogStack[log.DocumentID].ContainsKey(log.SearchKeyID))
            {
                SearchKeyUpdateLogStack[log.DocumentID].Add(log.SearchKeyID, new Stack<KeywordsMatrixHistoryLog>());
            }
            SearchKeyUpdateLogStack[log.DocumentID][log.SearchKeyID].Push(log);
        }

        /// <summary>
        /// Returns null when the pair was never pushed or its stack is empty, so callers must check
        /// the result before using it.
        /// </summary>
        public KeywordsMatrixHistoryLog PopSearchKeyUpdateLog(long document_id, long search_key_id)
        {
            dynamic d = null;
            if (SearchKeyUpdateLogStack.ContainsKey(document_id) && SearchKeyUpdateLogStack[document_id].ContainsKey(search_key_id) && SearchKeyUpdateLogStack[document_id][search_key_id].Count > 0)
            {
                d = SearchKeyUpdateLogStack[document_id][search_key_id].Pop();
            }
            return d;
        }

        /// <summary>
        /// Walks every document and key, reads the top entry without popping it and stamps it with
        /// the stack depth. A pair whose stack was emptied yields no record.
        /// </summary>
        public List<Selectable<KeywordsMatrixHistoryLog>> GetSearchKeyHistory()
        {
            var records = new List<Selectable<KeywordsMatrixHistoryLog>>();
            foreach (var kp in SearchKeyUpdateLogStack)
            {
                foreach (var kp_sk in kp.Value)
                {
                    KeywordsMatrixHistoryLog obj = new KeywordsMatrixHistoryLog();
                    // TryPeek replaces obj with the stack's top entry, so the count below is
                    // written onto the stored log itself and the freshly created object is
                    // discarded.
                    if (kp_sk.Value.TryPeek(out obj))
                    {
                        // For example, three edits to one key of one document give one record with
                        // a count of 3.
                        obj.DocumentLogCount = kp_sk.Value.Count();
                        records.Add(new Selectable<KeywordsMatrixHistoryLog>(obj));
                    }
                }
            }
            return records;
        }
    }
}
