/*
 * Holds one named symbol setting together with the runtime type of its value and an optional
 * description. Two instances compare equal field by field, and the hash code is built from the
 * same four fields so that it stays consistent with Equals. NameProperty gives a display form of
 * the name with spaces inserted between merged words.
 */
using System;
using System.Text;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class DrawingSymbolProperty
    {
        private object value;

        public string Name { get; set; }
        public Type Type { get; set; }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
        public string Description { get; set; }
        /// <summary>
        /// Two properties count as equal when their name, type, value and description match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not DrawingSymbolProperty otherProperty)
            {
                return false;
            }

            return string.Equals(Name, otherProperty.Name) &&
                Equals(Type, otherProperty.Type) &&
                Equals(Value, otherProperty.Value) &&
                string.Equals(Description, otherProperty.Description);
        }

        /// <summary>
        /// XORs the four member hashes, using 0 for any null member, so equal properties always
        /// produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashValue = 0;
            
                hashValue = (Name?.GetHashCode() ?? 0) ^
                (Type?.GetHashCode() ?? 0) ^
                (Value?.GetHashCode() ?? 0) ^
                (Description?.GetHashCode() ?? 0);
            return hashValue;
        }

        public string NameProperty
        {
            get
            {
                return AddSpacesToMergedWords(Name);
            }
        }

        private string AddSpacesToMergedWords(string text)
        {
            // Null, empty or whitespace-only names all display as an empty string.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            StringBuilder sb = new StringBuilder(text.Length * 2);
            sb.Append(text[0]);

            for (int i = 1; i < text.Length; i++)
            {
                // A space goes before each capital that does not already follow a space, and
                // before every digit. For example, "FillColor2" becomes "Fill Color 2", and
                // "Size10" becomes "Size 1 0".
                if ((char.IsUpper(text[i]) && text[i - 1] != ' ') || char.IsDigit(text[i]))
                    sb.Append(' ');

                sb.Append(text[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The value must be non-null, because its runtime type is read from it and stored as Type.
        /// </summary>
        public DrawingSymbolProperty(string name, object value) {
            Name = name;
            Type = value.GetType();
            Value = value;
        }
    }
}
