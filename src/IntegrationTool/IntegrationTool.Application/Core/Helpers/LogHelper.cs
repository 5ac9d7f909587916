/*
 * Reads log entries from a terminal log proxy and converts them to local entries. RetrieveLogs
 * turns the filter into the library's criteria, requests every field the proxy offers and walks
 * the entries with an iterator. It skips erase markers, reformats each date and tags each entry
 * with the device id. Each criteria, interpreter, iterator and entry is disposed by using blocks.
 * Any exception ends the walk, and the entries collected so far are still returned. ClearLogs
 * erases the terminal log and reports success as a boolean.
 */
using Domain;
using Domain.Helpers;
using Domain.Interfaces;
using Morpho.MorphoAccess.Maci;
using System;
using System.Collections.Generic;

namespace Application.Helpers
{
    public class LogHelper : ILogHelper
    {
        public List<LocalLogEntry> RetrieveLogs(LocalLogFilterCriteria filter, int device_id, ILogProxy maciLogProxy)
        {
            List<LocalLogEntry> logItems = new List<LocalLogEntry>();
            try
            {
                using (ICriteria legacyCriteria = filter.ToLegacyCriteria())
                {
                    // Requests all available fields rather than a chosen subset.
                    string[] wantedFields = maciLogProxy.GetAvailableLogFields();
                    using (ILogInterpreter logInterpreter = maciLogProxy.RetrieveLogs(legacyCriteria as Criteria, wantedFields))
                    {
                        using (ILogIterator logIterator = logInterpreter.Iterator())
                        {
                            ulong minKey = ulong.MaxValue;
                            ulong maxKey = 0;
                            bool eraseLogExist = false;
                            while (logIterator.HasNext())
                            {
                                using (ILogEntry logEntry = logIterator.Next())
                                {
                                    // Erase markers carry no log data, so they are only flagged
                                    // and skipped.
                                    if (logEntry.GetLogEntryType() == EntryType.ERASE_ENTRY)
                                    {
                                        if (!eraseLogExist)
                                        {
                                            eraseLogExist = true;
                                        }
                                        continue;
                                    }

                                    LocalLogEntry log = LocalLogEntry.FromMaciLogEntry(logEntry);

                                    // Expects eight date digits, one separator character at index
                                    // 8, then six time digits (yyyyMMdd?HHmmss). Any other shape
                                    // makes ParseExact throw, which stops the loop and keeps only
                                    // the earlier entries. A null provider means the current
                                    // culture.
                                    var date = DateTime.ParseExact((log.Date.Substring(0, 8) + " " + log.Date.Substring(9)), "yyyyMMdd HHmmss", null);
                                    // The output becomes "yyyy-MM-dd HH:mm:ss".
                                    log.Date = date.ToString("yyyy-MM-dd HH:mm:ss");
                                    // The entry's own Id is replaced by the device id given by the
                                    // caller.
                                    log.Id = device_id.ToString();
                                    logItems.Add(log);

                                    ulong nextKeyCandidate;
                                    // The key range only moves when the id parses as an unsigned
                                    // number, so a negative device id leaves minKey and maxKey at
                                    // their start values.
                                    if (ulong.TryParse(log.Id, out nextKeyCandidate))
                                    {
                                        minKey = Math.Min(minKey, nextKeyCandidate);
                                        maxKey = Math.Max(maxKey, nextKeyCandidate);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (MaciException maciException)
            {
                Constants.log.Error("Exception in MACI process: " + maciException.Message);
            }
            catch (Exception ex)
            {
                Constants.log.Error("Generic exception when retrieving logs->" + ex.Message);
            }

            // Logged even after an exception was caught, in which case the list may be partial or
            // empty.
            Constants.log.Info("Retrieved logs");
            return logItems;
        }

        public bool ClearLogs(ILogProxy maciLogProxy)
        {
            try
            {
                // True means only that EraseLog returned without throwing.
                maciLogProxy.EraseLog();
                return true;
            }
            catch (Exception ex)
            {
                Constants.log.Error("Exception when clearing logs->" + ex.Message);
            }
            return false;
        }
    }
}
