/*
 * Holds one reading as four strings: number, value, unit and time. It uses plain get/set
 * properties with no validation and no change notification.
 */
namespace Meter3349W
{
    public class ListData
    {

        private string _no;
        public string No
        {
            get { return this._no; }
            set { this._no = value; }
        }

        private string _value;
        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        private string _unit;
        public string Unit
        {
            get { return this._unit; }
            set { this._unit = value; }
        }

        private string _time;
        public string Time
        {
            get { return this._time; }
            set { this._time = value; }
        }

    }

}
