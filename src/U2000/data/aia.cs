/*
 * ANDI/AIA chromatography files (netCDF classic format): aia reads one, cdf writes one.
 */
using System;
using System.Collections.Generic;

namespace U2000.data
{
    public class aia
    {
        public string experiment_title = "", separation_experiment_type = "", detector_name = "", detector_unit = "";
        public string detection_method_name = "", detection_method_comments = "", injection_date_time_stamp = "";
        public string retention_unit = "", operator_name = "";
        public float sample_injection_volume, sample_amount, actual_delay_time, actual_sampling_interval, actual_run_time_length;
        public List<float> ordinate_values = new List<float>();

        public bool Load(string file, bool header)
        {
            throw new NotImplementedException("CDF import and export");
        }
    }

    public class cdf : aia
    {
        public bool Save(ref string file)
        {
            throw new NotImplementedException("CDF import and export");
        }
    }
}
