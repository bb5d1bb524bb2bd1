/*
 * Holds the parameters of one CRC algorithm and renders them as a multi-line text summary: its
 * names, width, polynomial, initial value, input and output reflection, final XOR, check value and
 * notes. CRCUtil reads Width, Polynom, Initial, ReflectInput, ReflectOutput and XorOutput from
 * such an object when it computes a table-driven CRC.
 */
using System.Text;

namespace Connect.Tools
{
    public class CRCParameter
    {
        /// <summary>
        /// Every value is stored as given, without checks. A null name array later makes ToString
        /// throw.
        /// </summary>
        public CRCParameter(string[] name, int width, uint polynom, uint initial, bool reflectInput, bool reflectOutput, uint xorOutput, uint check, string notes, string primaryDocs)
        {
            Name            = name;
            Width           = width;
            Polynom         = polynom;
            Initial         = initial;
            ReflectInput    = reflectInput;
            ReflectOutput   = reflectOutput;
            XorOutput       = xorOutput;
            // The check value has no property, so it can be set only here and is read only by
            // ToString.
            this.check      = check;
            Notes           = notes;
            PrimaryDocs     = primaryDocs;
        }

        public string[] Name { get; set; }
        public int Width { get; set; }
        public uint Polynom { get; set; }
        public uint Initial { get; set; }
        public bool ReflectInput { get; set; }
        public bool ReflectOutput { get; set; }
        public uint XorOutput { get; set; }
        public string Notes { get; set; }
        public string PrimaryDocs { get; set; }

        private uint check;

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();

            // The label turns plural when there is more than one alias. Each name is quoted, and
            // names are joined with " / ", with a newline after the last one.
            buf.Append("Name" + (Name.Length > 1 ? "s: " : ": "));
            for (var i = 0; i < Name.Length; i++)
                buf.Append("\"" + Name[i] + "\"" + (i < Name.Length - 1 ? " / " : "") + (i == Name.Length - 1 ? "\n" : ""));
            buf.Append("Width: " + Width + "\n");
            // The format string is built from the width, so values are zero-padded to Width/4 hex
            // digits. For example, Width 16 gives "X04" (four digits) and Width 32 gives "X08".
            // Integer division truncates, so Width 12 gives three digits.
            buf.Append("Polynom: " + Polynom.ToString("X0" + (Width / 4)) + "\n");
            buf.Append("Initial: " + Initial.ToString("X0" + (Width / 4)) + "\n");
            buf.Append("ReflectInput: " + ReflectInput + "\n");
            buf.Append("ReflectOutput: " + ReflectOutput + "\n");
            buf.Append("XorOutput: " + XorOutput.ToString("X0" + (Width / 4)) + "\n");
            buf.Append("Check: " + check.ToString("X0" + (Width / 4)) + "\n");
            buf.Append("Notes: " + Notes + "\n");
            buf.Append("PrimaryDocs: " + PrimaryDocs);

            return buf.ToString();
        }
    }
}
