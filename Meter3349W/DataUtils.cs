namespace Meter3349W
{
    /// <summary>
    /// Reads little fields out of an event's data and moves index past them. Past the end of data
    /// they set dataErr and give 0; dataErr is never cleared here.
    /// </summary>
    public class DataUtils
    {
        public byte Unload8Bits(byte[] data, ref int index, ref bool dataErr)
        {
            byte value = 0;
            return Unload8Bits(data, ref index, ref value, ref dataErr);
        }

        public byte Unload8Bits(byte[] data, ref int index, ref byte value, ref bool dataErr)
        {
            value = 0;
            if (data == null || index < 0 || index >= data.Length)
            {
                dataErr = true;
                return value;
            }
            value = data[index];
            index++;
            return value;
        }

        public ushort Unload16Bits(byte[] data, ref int index, ref bool dataErr, bool direction)
        {
            ushort value = 0;
            return Unload16Bits(data, ref index, ref value, ref dataErr, direction);
        }

        /// <summary>
        /// direction false: low byte first; true: high byte first.
        /// </summary>
        public ushort Unload16Bits(byte[] data, ref int index, ref ushort value, ref bool dataErr, bool direction)
        {
            value = 0;
            if (data == null || index < 0 || index + 1 >= data.Length)
            {
                dataErr = true;
                return value;
            }
            if (direction)
            {
                value = (ushort)((data[index] << 8) | data[index + 1]);
            }
            else
            {
                value = (ushort)(data[index] | (data[index + 1] << 8));
            }
            index += 2;
            return value;
        }
    }
}
