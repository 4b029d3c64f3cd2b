using System;

namespace Lanmeno.IxnoTo.Process
{
    /// <summary>
    /// Represents a most recently used item.
    /// </summary>
    [Serializable]
    public class MRUItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MRUItem"/> class.
        /// </summary>
        public MRUItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MRUItem"/> class.
        /// </summary>
        public MRUItem(string name, string path)
        {
            Name = name;
            Path = path;
        }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Overrides the Equals method to compare the two given MRUItem objects returns true if they are equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Instances of different types are never equal, even with the same Name and Path.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            // The cast is needed to select the private typed overload. Without it this call would
            // resolve back to Equals(object).
            return Equals((MRUItem)obj);
        }

        /// <summary>
        /// Override the Object.GetHashCode as a part of equatable implementation
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // This is case-insensitive to match Equals, so "A" and "a" produce the same hash.
                // Multiplication binds before XOR, and unchecked lets the product wrap on
                // overflow.
                return (Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0) * 397 ^ (Path != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Path) : 0);
            }
        }

        /// <summary>
        /// Compares the left and right to check if they are equal 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(MRUItem left, MRUItem right)
        {
            // The static object.Equals handles null and identical references first, then calls the
            // Equals override.
            return Equals(left, right);
        }


        /// <summary>
        /// Compares the left and right to check if they are not equal 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(MRUItem left, MRUItem right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Both Name and Path are compared ignoring case with ordinal rules, so items that differ
        /// only in letter case are equal.
        /// </summary>
        private bool Equals(MRUItem other)
        {
            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }
    }
}
