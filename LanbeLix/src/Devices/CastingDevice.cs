/*
 * Base record of a castable device: name, identifier, manufacturer and model, printed together as
 * one line.
 */
namespace LanbeLix.Devices
{
    public abstract class CastingDevice
    {
        private string id;

        public string Name { get; set; }
        public string Id { get { return id; } set { id = value; } }

        public string Manufacturer { get; set; }
        public string ModelName { get; set; }

        public override string ToString()
        {
            // Yields "Name, Manufacturer ModelName"; a null part prints as empty text.
            return Name + ", " + this.Manufacturer + " " + this.ModelName;
        }

    }
}
