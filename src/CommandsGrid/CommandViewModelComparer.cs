/*
 * Orders command view models for the grid: nulls first, then Erased commands ahead of every other
 * state, then by parsed creation time, sequence number and finally Id compared case-insensitively
 * with the invariant culture. The comparer holds no state, so the shared Default instance serves
 * every sort.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TelteRo.Modularity.Commands;

namespace TelteRo.CommandsGrid
{
    public sealed class CommandViewModelComparer
        : IComparer<CommandViewModel>
    {
        #region Fields

        private static readonly CommandViewModelComparer DefaultInstance = new CommandViewModelComparer();

        #endregion

        #region Properties

        public static CommandViewModelComparer Default
        {
            get { return CommandViewModelComparer.DefaultInstance; }
        }

        #endregion

        #region Methods

        public int Compare(CommandViewModel x, CommandViewModel y)
        {
            bool xIsNull = Object.ReferenceEquals(x, null);
            bool yIsNull = Object.ReferenceEquals(y, null);

            if (xIsNull && yIsNull)
            {
                return 0;
            }
            else if (xIsNull)
            {
                return -1;
            }
            else if (yIsNull)
            {
                return 1;
            }

            // Sort active over removed
            // Erased are considered able to replace an active
            int xRM = (x.State == PluginCommandState.Erased) ? -1 : 1;
            int yRM = (y.State == PluginCommandState.Erased) ? -1 : 1;

            // Erased maps to -1 and every other state to 1, so an Erased command sorts before a
            // Pending one whatever their times.
            int result = Comparer<int>.Default.Compare(xRM, yRM);
            if (result != 0)
            {
                return result;
            }

            // Sort by created time
            DateTime? xDate = this.TryParseUtcString(x.CreatedUtc);
            // Creation strings that do not parse become null and sort before any parsed time.
            DateTime? yDate = this.TryParseUtcString(y.CreatedUtc);

            // results can be null
            result = this.CompareDateTimes(xDate, yDate);
            if (result != 0)
            {
                return result;
            }

            // Sort by sequence number
            result = Comparer<int>.Default.Compare(x.SequenceNumber, y.SequenceNumber);
            if (result != 0)
            {
                return result;
            }

            // Sort alphabetically
            result = StringComparer.InvariantCultureIgnoreCase.Compare(x.Id, y.Id);
            if (result != 0)
            {
                return result;
            }

            // Ids equal apart from case, such as ab and AB, leave the two items equal.
            return 0;
        }

        /// <summary>
        /// Returns null for text DateTime.TryParse rejects, including null or empty input;
        /// DateTimeStyles.None turns strings with an offset into local time before comparison.
        /// </summary>
        private DateTime? TryParseUtcString(string utcString)
        {
            DateTime date;
            if (DateTime.TryParse(utcString, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }

            return null;
        }

        /// <summary>
        /// Example: with a missing and b parsed the result is -1, so the command without a readable
        /// time comes first.
        /// </summary>
        private int CompareDateTimes(DateTime? a, DateTime? b)
        {
            bool aNull = a.IsNull();
            bool bNull = b.IsNull();

            if (aNull && bNull)
            {
                return 0;
            }

            if (aNull)
            {
                return -1;
            }
            else if (bNull)
            {
                return 1;
            }
            
            return Comparer<DateTime>.Default.Compare(a.Value, b.Value);
        }

        #endregion
    }
}
