/*
 * Fills a text template by replacing %_NAME_% placeholders with values from a Station, the clock,
 * application settings, each server and the track history, then deletes any placeholder still
 * left. The template is set through a constructor, Text or Convert, and ToString, also reached
 * through the implicit string conversion, does all the work and keeps its result in output. Every
 * substituted value passes through Escape, which doubles or prefixes a configured search string.
 * Station values are read under a lock on the station, and each server's values under a lock on
 * that server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HistoryItem = BrileDor.Inspector.HistoryItem;
using IServer = BrileDor.Inspector.IServer;
using AudioCheckState = BrileDor.Inspector.AudioCheckState;
using BrileDor.Inspector;

namespace BrileDor.Notifiers
{
    internal class Templatizer
    {
        /// <summary>
        /// Template text; it is never altered by ToString, so the same template can be rendered
        /// again with fresh values.
        /// </summary>
        private string str;
        private readonly Station station;
        /// <summary>
        /// Result being built; each ToString call restarts it from str.
        /// </summary>
        private string output;

        public Templatizer(Station station)
        {
            this.station = station;
            str = "";
        }

        public Templatizer(Station station, string str)
        {
            this.station = station;
            this.str = str;
        }

        /// <summary>
        /// Write-only; the new template takes effect on the next ToString or string conversion.
        /// </summary>
        public string Text
        {
            set { this.str = value; }
        }

        /// <summary>
        /// Before prefixes each match with EscapeSequence; any other value doubles the match
        /// instead.
        /// </summary>
        public EscapeMode EscapeMethod { get; set; }

        /// <summary>
        /// Null or empty turns escaping off entirely.
        /// </summary>
        public string EscapeSearch { get; set; }

        public string EscapeSequence { get; set; }

        /// <summary>
        /// Replaces the stored template, so later conversions of this instance use this text as
        /// well.
        /// </summary>
        public string Convert(string stringToConvert)
        {
            str = stringToConvert;
            return ToString();
        }

        public static implicit operator string(Templatizer temp)
        {
            return temp.ToString();
        }

        /// <summary>
        /// Example: with EscapeSearch "%" and EscapeSequence "\", Before turns "50%" into "50\%",
        /// while the doubling mode gives "50%%"; null or empty values come back unchanged.
        /// </summary>
        private string Escape(string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(EscapeSearch))
                return value;

            string retVal = value;
            if (EscapeSearch.Length > 0)
            {
                if (EscapeMethod.Equals(EscapeMode.Before))
                {
                    retVal = value.Replace(EscapeSearch, EscapeSequence + EscapeSearch);
                }
                else
                {
                    retVal = value.Replace(EscapeSearch, EscapeSearch + EscapeSearch);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Placeholders are replaced in sections, and the final regex pass removes whatever nothing
        /// matched, such as %_SERVER_5_ADDRESS_% when only three servers exist.
        /// </summary>
        public override string ToString()
        {
            int i;
            List<IServer> servers;
            string previousTrack;
            HistoryItem[] items;

            lock (station)
            {
                #region Station
                output = str;
                
                output = output.Replace("%_STATION_NAME_%", Escape(station.Name));
                output = output.Replace("%_STATION_LISTENERS_%", Escape(station.GetListeners().ToString()));
                output = output.Replace("%_STATION_TRACK_%", Escape(station.GetTrack().Track));
                output = output.Replace("%_STATION_ARTIST_%", Escape(station.GetTrack().Artist));
                output = output.Replace("%_STATION_TITLE_%", Escape(station.GetTrack().Title));
                output = output.Replace("%_STATION_ALBUM_%", Escape(station.GetTrack().Album));
                output = output.Replace("%_STATION_ALBUM_COVER_%", Escape(station.GetTrack().GetLargestImageUrl()));
                output = output.Replace("%_STATION_TRACK_DURATION_%", Escape(station.GetTrack().Duration.ToString()));
                output = output.Replace("%_STATION_TRACK_RETRIEVAL_STATUS_%", Escape(station.GetTrack().Succeeded ? "true" : "false"));
                output = output.Replace("%_STATION_ACTIVE_SERVERS_%", Escape(station.GetActiveServersCount().ToString()));
                output = output.Replace("%_STATION_TOTAL_SERVERS_%", Escape(station.ServerCount.ToString()));
                output = output.Replace("%_STATION_LOWEST_SERVER_ADDRESS_%", Escape(station.GetLowListenerServer().Address));
                output = output.Replace("%_STATION_ALBUM_%", Escape(station.GetTrack().Album));
                output = output.Replace("%_STATION_HISTORY_TRACK_COUNT_%", Escape((station.TrackCount - 1).ToString()));

                string state;
                // When the check is Started, success reads as "Ramping" and failure as "Silent";
                // any other status is shown by its enum name.
                if (station.AudioCheckStatus != AudioCheckState.Started)
                {
                    state = station.AudioCheckStatus.ToString();
                }
                else
                {
                    state = station.AudioCheckSuccess ? "Ramping" : "Silent";
                }

                string lastState = station.AudioLastCheckStatus.ToString();
                // The last status name is overridden whenever it holds the enum default or the
                // current check is Stopped: success then reads "Silent", failure "Active".
                if (station.AudioLastCheckStatus == default(AudioCheckState) || station.AudioCheckStatus == AudioCheckState.Stopped)
                {
                    if (station.AudioCheckSuccess)
                    {
                        lastState = "Silent";
                    }
                    else
                    {
                        lastState = "Active";
                    }
                }

                output = output.Replace("%_STATION_AUDIO_CHECK_SUCCESS_%", Escape(station.AudioCheckSuccess ? "Success" : "Failure"));
                output = output.Replace("%_STATION_AUDIO_CHECK_STATE_%", Escape(state));
                output = output.Replace("%_STATION_AUDIO_DBV_RIGHT_%", Escape(string.Format("{0:0.00}", station.AudioTriggeredDBRight)));
                output = output.Replace("%_STATION_AUDIO_DBV_LEFT_%", Escape(string.Format("{0:0.00}", station.AudioTriggeredDBLeft)));
                output = output.Replace("%_STATION_AUDIO_CHECK_INTERVAL_%", Escape(station.AudioCheckInterval.ToString()));
                output = output.Replace("%_STATION_AUDIO_CHECK_STATE_DURATION_%", Escape(string.Format("{0:0.00}", station.AudioCheckSuccessDuration)));
                // Formatted with the current culture, so the decimal separator can be a comma; the
                // {0:0.00} formats above also follow the current culture.
                output = output.Replace("%_STATION_AUDIO_DBV_MINIMUM_%", Escape(station.AudioDBMinLevel.ToString(CultureInfo.CurrentCulture)));

                // Restarting gets its own reconnect message; otherwise the wording depends on
                // whether the audio check succeeded.
                if (station.AudioCheckStatus == AudioCheckState.Restarting)
                {
                    output = output.Replace("%_STATION_AUDIO_ALERT_%", Escape(string.Format("{0} is Disconnected, Reconnecting...", station.Name)));
                }
                else
                {
                    // Example: 150 seconds gives Floor(2.5) = 2, so "2 mins"; exactly 60 stays
                    // "less than a minute" because the test is strictly greater.
                    string tense = "less than a minute";
                    if (station.AudioCheckSuccessDuration > 60.0)
                    {
                        tense = string.Format("{0:0} mins", Math.Floor(station.AudioCheckSuccessDuration / 60.0));
                    }
                    if (station.AudioCheckSuccess)
                    {
                        output = output.Replace("%_STATION_AUDIO_ALERT_%", Escape(string.Format("{0} is {1} was {2} for {3} resolved with L: {4:0.00} dBV R: {5:0.00} dBV.", station.Name, state, lastState, tense, station.AudioTriggeredDBLeft, station.AudioTriggeredDBRight)));
                    }
                    else
                    {
                        output = output.Replace("%_STATION_AUDIO_ALERT_%", Escape(string.Format("{0} is {1}!  It was {2} for {3} current levels L: {4:0.00} dBV R: {5:0.00} dBV.", station.Name, state, lastState, tense, station.AudioTriggeredDBLeft, station.AudioTriggeredDBRight)));
                    }
                }
                #endregion
            }

            #region Date/System
            // Each placeholder reads the clock separately, so fields in one render can come from
            // slightly different instants.
            output = output.Replace("%_CURRENT_DATE_%", Escape(DateTime.Now.ToString(CultureInfo.CurrentCulture)));
            output = output.Replace("%_CURRENT_DATE_LONG_TIME_%", Escape(DateTime.Now.ToLongTimeString()));
            output = output.Replace("%_CURRENT_DATE_YEAR_%", Escape(DateTime.Now.Year.ToString()));
            output = output.Replace("%_CURRENT_DATE_MONTH_%", Escape(DateTime.Now.Month.ToString()));
            output = output.Replace("%_CURRENT_DATE_DAY_%", Escape(DateTime.Now.Day.ToString()));
            output = output.Replace("%_CURRENT_DATE_HOUR_%", Escape(DateTime.Now.Hour.ToString()));
            // "hh" is the two-digit 12-hour hour and "tt" the current culture's AM/PM designator.
            output = output.Replace("%_CURRENT_DATE_HOUR12_%", Escape(DateTime.Now.ToString("hh")));
            output = output.Replace("%_CURRENT_DATE_MINUTE_%", Escape(DateTime.Now.Minute.ToString()));
            output = output.Replace("%_CURRENT_DATE_SECOND_%", Escape(DateTime.Now.Second.ToString()));
            output = output.Replace("%_CURRENT_DATE_MILLISECOND_%", Escape(DateTime.Now.Millisecond.ToString()));
            output = output.Replace("%_CURRENT_DATE_TOD_%", Escape(DateTime.Now.ToString("tt")));
            output = output.Replace("%_RTB_USER_%", Escape(BrileDor.Properties.Settings.Default.Username));
            output = output.Replace("%_TOUCH_INTERVAL_%", Escape(BrileDor.Properties.Settings.Default.checkInterval.ToString()));
            #endregion

            #region Servers
            // Servers are numbered from 1 in list order; the underscore after the number keeps
            // %_SERVER_1_ from matching %_SERVER_11_.
            i = 1;
            lock (station)
            {
                // The station lock covers only fetching the list; each server is then locked on
                // its own while its values are read.
                servers = station.GetServerListCopy(false);
            }
            foreach (IServer s in servers)
            {
                lock (s)
                {
                    output = output.Replace("%_SERVER_" + i + "_ADDRESS_%", Escape(s.Address));

                    // With no Type, the TYPELABEL placeholder is left for the cleanup pass to
                    // delete.
                    if (s.Type != null)
                    {
                        output = output.Replace("%_SERVER_" + i + "_TYPELABEL_%", Escape(s.Type.ServerLabel));
                    }
                    foreach (KeyValuePair<string, string> a in s.GetAllAttributes())
                    {
                        if (a.Value != null)
                        {
                            // Keys are upper-cased with spaces turned into underscores: key "Bit
                            // Rate" on server 2 fills %_SERVER_2_BIT_RATE_%. Null values are
                            // skipped, leaving their placeholder for cleanup.
                            output = output.Replace("%_SERVER_" + i + "_" + a.Key.ToUpper().Replace(' ', '_') + "_%", Escape(a.Value));
                        }
                    }
                    // Runs after the attributes, so a non-null attribute keyed "Status" fills this
                    // placeholder first and s.Status is then unused.
                    output = output.Replace("%_SERVER_" + i + "_STATUS_%", Escape(s.Status));
                }
                i++;
            }
            #endregion

            #region Track History
            // History indexes count down from TrackCount - 1, matching
            // %_STATION_HISTORY_TRACK_COUNT_%. An item repeating the previously kept track is
            // skipped without using an index: with TrackCount 4 and items A, A, B, C, A gets 3, B
            // 2 and C 1.
            i = station.TrackCount - 1;
            previousTrack = "";
            lock (station)
            {
                items = station.GetHistoryListCopy();
            }
            foreach (HistoryItem item in items)
            {
                // Only the immediately preceding kept item is compared, so A, B, A yields three
                // separate entries.
                if (item.Track.Track != previousTrack)
                {
                    previousTrack = item.Track.Track;

                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_%", Escape(item.EntryDate.ToString(CultureInfo.CurrentCulture)));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_LONG_TIME_%", Escape(item.EntryDate.ToLongTimeString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_YEAR_%", Escape(item.EntryDate.Year.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_MONTH_%", Escape(item.EntryDate.Month.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_DAY_%", Escape(item.EntryDate.Day.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_HOUR_%", Escape(item.EntryDate.Hour.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_HOUR12_%", Escape(item.EntryDate.ToString("hh")));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_MINUTE_%", Escape(item.EntryDate.Minute.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_SECOND_%", Escape(item.EntryDate.Second.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_MILLISECOND_%", Escape(item.EntryDate.Millisecond.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_DATE_TOD_%", Escape(item.EntryDate.ToString("tt")));

                    output = output.Replace("%_STATION_HISTORY_" + i + "_TRACK_%", Escape(item.Track.Track));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_ARTIST_%", Escape(item.Track.Artist));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_TITLE_%", Escape(item.Track.Title));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_ALBUM_%", Escape(item.Track.Album));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_ALBUM_COVER_%", Escape(item.Track.GetLargestImageUrl()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_TRACK_DURATION_%", Escape(item.Track.Duration.ToString()));
                    output = output.Replace("%_STATION_HISTORY_" + i + "_TRACK_RETRIEVAL_STATUS_%", Escape(item.Track.Succeeded ? "true" : "false"));

                    i--;
                }
            }
            #endregion

            #region Cleanup
            // The non-greedy match removes each leftover placeholder separately: "%_A_% and %_B_%"
            // becomes " and ". Because "." does not match a newline, a span broken across lines
            // stays, and any %_..._% text inside a substituted value is removed too.
            output = System.Text.RegularExpressions.Regex.Replace(output, @"%_(.*?)_%", "");
            #endregion

            return output;
        }
    }
}
