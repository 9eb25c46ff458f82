/*
 * ANDI/AIA chromatography files (netCDF classic format): aia reads one, cdf writes one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace U2000.data
{
    public class aia
    {
        public string experiment_title = "", separation_experiment_type = "", detector_name = "", detector_unit = "";
        public string detection_method_name = "", detection_method_comments = "", injection_date_time_stamp = "";
        public string retention_unit = "", operator_name = "";
        public float sample_injection_volume, sample_amount, actual_delay_time, actual_sampling_interval, actual_run_time_length;
        public List<float> ordinate_values = new List<float>();

        /// <summary>The string fields; their names are the ANDI global attribute names.
        /// </summary>
        internal static readonly string[] texts = { "experiment_title", "separation_experiment_type", "detector_name", "detector_unit",
            "detection_method_name", "detection_method_comments", "injection_date_time_stamp", "retention_unit", "operator_name" };
        // "CDF\x01" as a big-endian int, the list tags and the types used.
        internal const int MAGIC = 0x43444601, NC_DIMENSION = 10, NC_VARIABLE = 11, NC_ATTRIBUTE = 12, NC_CHAR = 2, NC_FLOAT = 5;
        /// <summary>Bytes of one value by netCDF type: byte, char, short, int, float, double.
        /// </summary>
        static readonly int[] size = { 0, 1, 1, 2, 4, 4, 8 };

        /// <summary>Reads the ANDI fields of a netCDF classic (CDF-1) file. header: read only the
        /// attributes and scalar variables and leave ordinate_values empty. Returns false when the
        /// file does not start with the CDF-1 magic; a damaged file throws.
        /// </summary>
        public bool Load(string file, bool header)
        {
            using (var br = new BinaryReader(File.OpenRead(file)))
            {
                if (br.BaseStream.Length < 4 || r_int(br) != MAGIC) return false;
                int numrecs = r_int(br);
                // Each list starts with its tag (0 when absent) and count; tags are not checked.
                r_int(br);
                var dims = new int[r_int(br)];
                for (int i = 0; i < dims.Length; i++) { r_name(br); dims[i] = r_int(br); }
                var atts = r_atts(br);
                r_int(br);
                var vars = new Dictionary<string, nc>();
                for (int i = r_int(br); i > 0; i--)
                {
                    string name = r_name(br);
                    var ids = new int[r_int(br)];
                    for (int k = 0; k < ids.Length; k++) ids[k] = r_int(br);
                    r_atts(br);
                    vars[name] = new nc { ids = ids, type = r_int(br), vsize = r_int(br), begin = r_int(br) };
                }

                // The record dimension has length 0 and numrecs entries. A record variable is read only
                // when it is the only one, since only then do its records lie together.
                int recvars = vars.Values.Count(v => v.ids.Length > 0 && dims[v.ids[0]] == 0);
                float[] values(string name)
                {
                    if (!vars.TryGetValue(name, out var v)) return new float[0];
                    int n = size[v.type];
                    foreach (var d in v.ids) n *= dims[d] == 0 ? numrecs : dims[d];
                    if (recvars > 1 && v.ids.Length > 0 && dims[v.ids[0]] == 0) throw new NotSupportedException("netCDF record variables");
                    br.BaseStream.Position = v.begin;
                    return nums(r_bytes(br, n), v.type);
                }
                string text(string name) =>
                    atts.TryGetValue(name, out var a) && a.type == NC_CHAR ? Encoding.UTF8.GetString(a.data).TrimEnd('\0') : "";
                float number(string name)
                {
                    if (!atts.TryGetValue(name, out var a)) return 0;
                    if (a.type != NC_CHAR) return nums(a.data, a.type).FirstOrDefault();
                    float.TryParse(Encoding.ASCII.GetString(a.data).Trim('\0', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out float f);
                    return f;
                }

                foreach (var t in texts) typeof(aia).GetField(t).SetValue(this, text(t));
                sample_injection_volume = number("sample_injection_volume");
                sample_amount = number("sample_amount");
                actual_sampling_interval = values("actual_sampling_interval").FirstOrDefault();
                actual_run_time_length = values("actual_run_time_length").FirstOrDefault();
                actual_delay_time = values("actual_delay_time").FirstOrDefault();
                ordinate_values = header ? new List<float>() : values("ordinate_values").ToList();
                return true;
            }
        }

        /// <summary>A variable header; vsize is read but not used.
        /// </summary>
        class nc { public int type, vsize, begin; public int[] ids; }
        /// <summary>Attribute list by name: type and raw big-endian values.
        /// </summary>
        static Dictionary<string, (int type, byte[] data)> r_atts(BinaryReader br)
        {
            var atts = new Dictionary<string, (int type, byte[] data)>();
            r_int(br);
            for (int i = r_int(br); i > 0; i--)
            {
                string name = r_name(br);
                int type = r_int(br), n = r_int(br) * size[type];
                atts[name] = (type, r_bytes(br, n));
                r_bytes(br, pad(n));
            }
            return atts;
        }
        /// <summary>short, int, float or double values; other types throw.
        /// </summary>
        static float[] nums(byte[] b, int type)
        {
            int n = size[type];
            var r = new float[b.Length / n];
            for (int i = 0; i < r.Length; i++)
            {
                if (BitConverter.IsLittleEndian) Array.Reverse(b, i * n, n);
                r[i] = type == 3 ? BitConverter.ToInt16(b, i * n) : type == 4 ? BitConverter.ToInt32(b, i * n) : type == 5 ? BitConverter.ToSingle(b, i * n)
                    : type == 6 ? (float)BitConverter.ToDouble(b, i * n) : throw new InvalidDataException("netCDF type " + type);
            }
            return r;
        }
        internal static int pad(int n) => (4 - n % 4) % 4;
        static byte[] r_bytes(BinaryReader br, int n)
        {
            var b = br.ReadBytes(n);
            return b.Length < n ? throw new EndOfStreamException() : b;
        }
        static int r_int(BinaryReader br) => BitConverter.ToInt32(be(r_bytes(br, 4)), 0);
        static string r_name(BinaryReader br)
        {
            int n = r_int(br);
            string name = Encoding.UTF8.GetString(r_bytes(br, n));
            r_bytes(br, pad(n));
            return name;
        }
        /// <summary>Swaps to or from big-endian in place.
        /// </summary>
        internal static byte[] be(byte[] b)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }
    }

    public class cdf : aia
    {
        /// <summary>Writes the fields as a netCDF classic file: texts and the two amounts as global
        /// attributes, ordinate_values over point_number and the three times as float scalars. A
        /// taken name gets "(2)", "(3)"... before the extension; the name used comes back in file.
        /// </summary>
        public bool Save(ref string file)
        {
            string ext = Path.GetExtension(file), stem = file.Substring(0, file.Length - ext.Length);
            for (int i = 2; File.Exists(file); i++) file = stem + "(" + i + ")" + ext;

            int n = ordinate_values.Count;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w_int(w, MAGIC, 0, NC_DIMENSION, 1);
            w_name(w, "point_number");
            w_int(w, n);

            w_int(w, NC_ATTRIBUTE, texts.Length + 2);
            foreach (var t in texts)
            {
                w_name(w, t);
                w_int(w, NC_CHAR);
                // A char attribute's count, bytes and padding are laid out like a name.
                w_name(w, (string)typeof(aia).GetField(t).GetValue(this) ?? "");
            }
            foreach (var (name, v) in new[] { ("sample_injection_volume", sample_injection_volume), ("sample_amount", sample_amount) })
            {
                w_name(w, name);
                w_int(w, NC_FLOAT, 1);
                w_float(w, v);
            }

            var vars = new[] { "ordinate_values", "actual_sampling_interval", "actual_run_time_length", "actual_delay_time" };
            var begins = new long[vars.Length];
            w_int(w, NC_VARIABLE, vars.Length);
            for (int k = 0; k < vars.Length; k++)
            {
                // ordinate_values has one dimension (point_number, id 0), the others none; no attributes.
                w_name(w, vars[k]);
                if (k == 0) w_int(w, 1, 0);
                else w_int(w, 0);
                w_int(w, 0, 0, NC_FLOAT, k == 0 ? 4 * n : 4);
                begins[k] = ms.Position;
                w_int(w, 0);
            }
            // The data follow the header, so each begin is filled in once the header length is known.
            int start = (int)ms.Position;
            for (int k = 0; k < vars.Length; k++)
            {
                ms.Position = begins[k];
                w_int(w, k == 0 ? start : start + 4 * n + 4 * (k - 1));
            }
            ms.Position = start;
            foreach (var v in ordinate_values) w_float(w, v);
            foreach (var v in new[] { actual_sampling_interval, actual_run_time_length, actual_delay_time }) w_float(w, v);

            File.WriteAllBytes(file, ms.ToArray());
            return true;
        }
        static void w_int(BinaryWriter w, params int[] vs)
        {
            foreach (var v in vs) w.Write(be(BitConverter.GetBytes(v)));
        }
        static void w_float(BinaryWriter w, float v) => w.Write(be(BitConverter.GetBytes(v)));
        static void w_name(BinaryWriter w, string s)
        {
            var b = Encoding.UTF8.GetBytes(s);
            w_int(w, b.Length);
            w.Write(b);
            w.Write(new byte[pad(b.Length)]);
        }
    }
}
