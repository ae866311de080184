using System;

namespace Symeza.Proom.ClientApi
{
    /// <summary>
    /// Where and as whom a Connection logs in. Compared by value, so a caller can tell whether a
    /// cached connection still fits.
    /// </summary>
    public class ConnectionSettings : ICloneable
    {
        /// <summary>
        /// The server's base address, e.g. http://127.0.0.1:8780/Proom12; calls go to {Url}/Api/Rest/...
        /// </summary>
        public string Url { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Locale { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is ConnectionSettings other
                && Url == other.Url
                && Login == other.Login
                && Password == other.Password
                && Locale == other.Locale;
        }

        public override int GetHashCode()
        {
            return (Url ?? string.Empty).GetHashCode() ^ (Login ?? string.Empty).GetHashCode();
        }
    }
}
