using System;

namespace WelveVia.Library.ConnectedObjectsServices.Entites
{
    /// <summary>
    /// Holds one recently-used entry and converts it to and from a single pipe-separated profile
    /// value in the order ObjectId, KeyRefValue, KeyRefDescription. Only the constructors set the
    /// properties.
    /// </summary>
    public class RecentlyUsedProfileValue
    {
        public string ObjectId { get; }
        public string KeyRefValue { get; }
        public string KeyRefDescription { get; }

        public RecentlyUsedProfileValue()
        {
        }

        public RecentlyUsedProfileValue(string profileValue)
        {
            if (!string.IsNullOrEmpty(profileValue))
            {
                // For example, "A1|K1|Desc" fills all three fields and "A1" fills only ObjectId.
                // Parts after the third are ignored, and a field that itself contains '|' shifts
                // the fields after it.
                string[] parts = profileValue.Split(new[] {'|'});
                if (parts.Length != 0)
                {
                    ObjectId = parts[0];
                }

                if (parts.Length > 1)
                {
                    KeyRefValue = parts[1];
                }

                if (parts.Length > 2)
                {
                    KeyRefDescription = parts[2];
                }
            }
        }

        public RecentlyUsedProfileValue(string objectId, string keyrefValue, string keyrefDescription)
        {
            ObjectId = objectId;
            KeyRefValue = keyrefValue;
            KeyRefDescription = keyrefDescription;
        }

        public override string ToString()
        {
            // Null fields become empty strings, so parsing this output gives empty strings rather
            // than nulls.
            return ObjectId + "|" + KeyRefValue + "|" + KeyRefDescription;
        }
    }
}
