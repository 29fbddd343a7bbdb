// Makers' framework: StringBuilder helpers.
using System.Globalization;
using System.Text;

namespace Lorrevia.Utils {
    public static class StringBuilderExtensions {
        /// <summary>
        /// Appends the number without culture grouping, e.g. 1234 as "1234".
        /// </summary>
        public static StringBuilder AppendNumber( this StringBuilder builder, int value ) {
            return builder.Append( value.ToString( CultureInfo.InvariantCulture ) );
        }
    }
}
