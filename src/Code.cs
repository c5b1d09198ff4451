using System;

namespace DoaEditor
{
    /// <summary>
    /// This class represents a byte value and a description of what that byte represents.
    /// </summary>
    public class Code : IComparable
    {
        /// <summary>
        /// Equality, hashing and ordering use only this byte, so two Codes with different
        /// descriptions but the same byte count as equal keys; changing it while the object sits in
        /// a hash-based collection strands its entry.
        /// </summary>
        protected byte val;
        protected string desc;

        public Code(byte value, string description)
        {
            val = value;
            desc = description;
        }

        /// <summary>
        /// Get or Set the byte a Code object represents.
        /// </summary>
        public byte Byte 
        { get { return val; } set { val = value; } }
        
        /// <summary>
        /// Returns the description of this Code.
        /// </summary>
        public override string ToString()
        {
            // Returned as-is, so list controls display the description, which is null if the
            // Code was constructed with a null description.
            return desc;
        }

        /// <summary>
        /// Compares a Code object to another object.
        /// </summary>
        public override bool Equals(object obj)
        {
            Code c = obj as Code;
            if (c == null)
                return false;
            return this.val.Equals(c.Byte);
        }

        /// <summary>
        /// Generates a hash code based on the value of this Code object.
        /// </summary>
        public override int GetHashCode()
        {
            return this.val.GetHashCode();
        }

        /// <summary>
        /// Compares this Code object to another object.
        /// </summary>
        /// <returns>An integer value that determines if one object is less than, equal to, or greater than another object.</returns>
        public int CompareTo(object obj)
        {
            if (obj is Code)
            {
                Code c = (Code)obj;
                return this.val.CompareTo(c.Byte);
            }
            // Any non-Code argument, including null, reports equality rather than throwing, so
            // mixed lists sort without errors.
            return 0;
        }
    }
}
