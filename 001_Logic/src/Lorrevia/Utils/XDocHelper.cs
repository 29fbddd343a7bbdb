// Makers' framework: reading and writing typed XML attributes.
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Utils {
    /// <summary>
    /// Attribute helpers for XElement, usable as extension methods. Numbers are written without
    /// culture; a missing or unreadable attribute gives the default value.
    /// </summary>
    public static class XDocHelper {
        public static bool HasAttribute( this XElement xe, string name ) {
            return xe.Attribute( name ) != null;
        }

        /// <summary>
        /// The attribute's text, or null when it is missing.
        /// </summary>
        public static string GetAttribute( this XElement xe, string name ) {
            XAttribute attribute = xe.Attribute( name );
            // Null tells a missing attribute from an empty one; the parsers below treat both as
            // unreadable and give the default.
            return attribute != null ? attribute.Value : null;
        }

        public static void SetAttribute( this XElement xe, string name, string value ) {
            // A null value removes the attribute, as SetAttributeValue does.
            xe.SetAttributeValue( name, value );
        }

        public static int ParseIntAttribute( this XElement xe, string name, int defaultValue = 0 ) {
            int value;
            string text = GetAttribute( xe, name );
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, e.g. " -12 "
            // reads as -12.
            return text != null && int.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : defaultValue;
        }

        public static void SetIntAttribute( this XElement xe, string name, int value ) {
            xe.SetAttributeValue( name, value.ToString( CultureInfo.InvariantCulture ) );
        }

        public static long ParseLongAttribute( this XElement xe, string name, long defaultValue = 0 ) {
            long value;
            string text = GetAttribute( xe, name );
            return text != null && long.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : defaultValue;
        }

        public static void SetLongAttribute( this XElement xe, string name, long value ) {
            xe.SetAttributeValue( name, value.ToString( CultureInfo.InvariantCulture ) );
        }

        /// <summary>
        /// Reads "x,y,z"; anything else gives Vector3.zero.
        /// </summary>
        public static Vector3 ParseVector3Attribute( this XElement xe, string name ) {
            // Unlike the other readers this one takes no default; any failure gives Vector3.zero.
            string text = GetAttribute( xe, name );
            if ( text == null ) {
                return Vector3.zero;
            }

            // Splitting on commas works because the invariant culture uses a dot for decimals;
            // e.g. "1.5,0,-2" gives (1.5, 0, -2), while "1,2" gives zero.
            string[] parts = text.Split( ',' );
            float x, y, z;
            if ( parts.Length != 3
                || !float.TryParse( parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x )
                || !float.TryParse( parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y )
                || !float.TryParse( parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z ) ) {
                return Vector3.zero;
            }
            return new Vector3( x, y, z );
        }

        public static void SetVector3Attribute( this XElement xe, string name, Vector3 value ) {
            // Each component is written with "R" so it reads back exactly.
            xe.SetAttributeValue( name, value.x.ToString( "R", CultureInfo.InvariantCulture ) + ","
                + value.y.ToString( "R", CultureInfo.InvariantCulture ) + ","
                + value.z.ToString( "R", CultureInfo.InvariantCulture ) );
        }
    }
}
