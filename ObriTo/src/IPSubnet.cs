using System;

namespace ObriTo
{
    public class IPSubnet
    {
        /// <summary>
        /// Represents the IP address.
        /// </summary>
        private readonly byte[] _address;

        /// <summary>
        /// Represents the length of the subnet prefix.
        /// </summary>
        private readonly int _prefixLength;
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IPSubnet"/> class.
        /// </summary>
        /// <param name="value">The IP subnet value (e.g. "192.168.1.0/24").</param>
        public IPSubnet(string value)
        {
            // A null value is rejected here, before Split would throw NullReferenceException.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            string[] parts = value.Split('/');
            if (parts.Length != 2)
            {
                throw new ArgumentException("Invalid CIDR notation.", "value");
            }
            // IPAddress.Parse throws FormatException for an unreadable address. The stored bytes
            // are 4 for IPv4 and 16 for IPv6.
            this._address = System.Net.IPAddress.Parse(parts[0]).GetAddressBytes();
            this._prefixLength = Convert.ToInt32(parts[1], 10);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the specified address is in the current subnet.
        /// </summary>
        /// <param name="address">The IP address in string format.</param>
        /// <returns>True if the specified address is in the current subnet; otherwise false.</returns>
        public bool Contains(string address)
        {
            // IPAddress.Parse throws on a null or unreadable address; this overload does not
            // return false for bad input.
            return this.Contains(System.Net.IPAddress.Parse(address).GetAddressBytes());
        }

        /// <summary>
        /// Determines whether the specified address is in the current subnet.
        /// </summary>
        /// <param name="address">The IP address in byte array format.</param>
        /// <returns>True if the specified address is in the current subnet; otherwise false.</returns>
        public bool Contains(byte[] address)
        {
            // Null throws, but an address of the wrong size returns false.
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            // Address families never match each other. An IPv4 address (4 bytes) is never inside
            // an IPv6 subnet (16 bytes), and the reverse also holds.
            if (address.Length != this._address.Length)
            {
                return false;
            }

            // Loop through our prefix length
            int i = 0;
            // A copy of the prefix length is counted down so the stored value stays unchanged.
            int prefixBits = _prefixLength;
            // Whole bytes of the prefix are compared exactly. For /20 this compares 2 bytes and
            // leaves 4 bits. For /0 it compares none, so any address of the same family matches.
            while (prefixBits >= 8)
            {
                // Validate that our source address is within the range of our target address
                if (address[i] != this._address[i])
                {
                    return false;
                }

                // Set variables for the remaining bits of the prefix length
                i++;
                // After the loop, prefixBits is between 0 and 7 and i indexes the partly covered
                // byte.
                prefixBits -= 8;
            }

            // If we have remaining bits of the prefix (not divisible by 8), we need to shift the bits right
            if (prefixBits > 0)
            {
                // Keeps the top prefixBits bits of the byte. For 4 bits, 255 >> 4 = 0x0F, and its
                // complement cut to a byte is 0xF0.
                byte mask = (byte)~(255 >> prefixBits);
                if ((address[i] & mask) != (this._address[i] & mask))
                {
                    return false;
                }
            }

            // Reached when every prefix bit matched. A prefix that ends on a byte boundary, such
            // as /24 or /32, skips the partial-byte test.
            return true;
        }
        #endregion
    }
}
