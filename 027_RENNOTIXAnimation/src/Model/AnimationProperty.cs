/*
 * Holds a named value that raises PropertyChanged when Value is replaced. Name is set only by the
 * constructor. Json.NET serializes just the two private fields marked with JsonProperty, under the
 * keys Name and Value.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationProperty : INotifyPropertyChanged
    {
        [JsonProperty("Name")]
        private string _name;

        [JsonProperty("Value")]
        private object _value;
        
        public AnimationProperty(string name, object value = null)
        {
            _name = name;
            _value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
        }

        public object Value
        {
            get { return _value; }

            set
            {
                // The operands are typed object, so this compares references: a boxed number equal
                // in value but held in a different box still counts as a change and raises the
                // event.
                if (_value != value)
                {
                    _value = value;

                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public override string ToString()
        {
            return "(" + _name + "=" + _value + ")";
        }
    }
}
