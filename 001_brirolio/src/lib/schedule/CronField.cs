/*
 * Expands the text of one cron-style schedule field into its allowed values and answers questions
 * about them. Init stores the bounds and the text, builds the shared bit table, then runs Parse.
 * Parse splits the text on commas, and ParseRange turns each item into a start, an end and a step
 * and fills both a list and a bitmask. Fit checks a value against the mask, while First and Next
 * walk the sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace brirolio.lib.schedule
{
    public class CronField
    {
        public int min_val;
        public int max_val;
        protected string value;
        protected List<int> l_values;
        protected long b_values;

        /// <summary>
        /// Shared table where entry i holds only bit i, covering values 0 to 59; it is built once
        /// and used by every field.
        /// </summary>
        protected static long[] bmask;
        protected static void initBMask()
        {
            if (bmask == null)
            {
                bmask = new long[60];

                long m = 0x01;
                for (int i = 0; i < 60; i++)
                {
                    bmask[i] = m;
                    m = m << 1;
                }
            }
        }
        protected virtual int parseNum (string s) {
            int num;
            if(!int.TryParse(s, out num))
                throw (new CronFieldException("'" + s + "' - invalid number."));

            if(num < min_val || num > max_val)
                throw (new CronFieldException(s + " - out of range [" + min_val + ":" + max_val + "]"));

            return num;
        }
        protected void fillValidRange(int beg_num, int end_num, int interval, List<int> l_values, ref long b_values)
        {
            for (int n = beg_num; n <= end_num; n += interval)
            {
                l_values.Add(n);
                b_values |= bmask[n];            
            }            
        }
        /// <summary>
        /// A start above the end wraps around the field: for hours, 22-2 gives 22, 23, 0, 1, 2. The
        /// step restarts at min_val for the second part, so 22-2/2 gives 22, 0 and 2.
        /// </summary>
        protected void fillRange(int beg_num, int end_num, int interval, List<int> l_values, ref long b_values)
        {
            if (beg_num <= end_num)
                fillValidRange(beg_num, end_num, interval, l_values, ref b_values);
            else
            {
                fillValidRange(beg_num, max_val, interval, l_values, ref b_values);
                fillValidRange(min_val, end_num, interval, l_values, ref b_values);
            }
        }
        /// <summary>
        /// These defaults make a bare '*' cover every value from min_val to max_val with step 1.
        /// </summary>
        protected void ParseRange (string val, ref List<int> l_values, ref long b_values) {
            int beg_num = min_val;
            int end_num = max_val;
            int interval = 1;
            
            string range = val;
            
            // Deal with interval part of the value
            if(range.Contains ('/')) {
                string[] str = range.Split('/');
                range = str[0];
                
                // The step must be at least 1 and at most half the field's span; for hours that is
                // (23 - 0 + 1) / 2 = 12.
                if(!int.TryParse(str[1], out interval)) 
                    throw (new CronFieldException ("Invalid interval number: '" + str[1] + "'"));
                else if(interval < 1 || interval > (max_val - min_val + 1) / 2)
                    throw (new CronFieldException ("Invalid interval: " + str[1]));
            }

            if(range != "*") {
                if(!range.Contains ('-')) {
                    beg_num = end_num = parseNum (range);
                    // A single start with an interval (5/2) runs from that start to the maximum.
                    if(val.Contains ('/'))
                        end_num = max_val;
                }
                else {
                    string[] str = range.Split('-');

                    // Only one dash is allowed; a missing bound such as '3-' reaches parseNum as
                    // an empty string and is rejected there.
                    if(str.Count() > 2)
                        throw (new CronFieldException ("Invalid range: " + range));

                    beg_num = parseNum (str [0]);
                    end_num = parseNum (str [1]);
               }
            }

            fillRange (beg_num, end_num, interval, l_values, ref b_values);
        }
        // Parse a cron field (i.e. min)
        protected virtual void Parse() {
            l_values = new List<int>();
            b_values = 0;

            foreach (string val in value.Split (',')) {
                ParseRange (val, ref l_values, ref b_values);
            }
            
            // Wrapped ranges and separate items can add values out of order, and Next needs them
            // ascending to find the smallest greater value.
            l_values.Sort();
        }
        protected void Init(string _value, int _min_val, int _max_val)
        {
            min_val = _min_val;
            max_val = _max_val;

            value = _value;

            // The table must exist before Parse sets bits in the mask.
            initBMask();

            Parse();
        }
        public bool Fit(int num)
        {
            return ((bmask[num] & b_values) == 0) ? false : true;
        }
        public virtual int First()
        {
            if(l_values.Count > 0)
                return(l_values[0]);
            
            return(max_val + 1);
        }
        /// <summary>
        /// Moves num to the smallest allowed value above it. If there is none, num wraps to First()
        /// and the method returns true so the caller can advance the next larger unit. For hours
        /// 0,12 with num 15, num becomes 0 and the result is true.
        /// </summary>
        public bool Next(ref int num) {
            bool one_step_up = false;
            
            if(l_values.Count == 0) 
                num = max_val + 1;
            else {
                one_step_up = true; // If we need to go to the next hour / minute ...
                
                foreach(int val in l_values) { 
                    if(val > num) {
                        num = val;
                        one_step_up = false;
                        break;
                    }
                }
                
                if(one_step_up) 
                    num = First();
            }

            return(one_step_up);
        }
        public override string ToString () {
            return string.Join(",", l_values.Select<int, string>(n => n.ToString()).ToArray<string>());
        }
    }

    public class CronHours : CronField
    {
        public CronHours(string _value)
        {
            Init(_value, 0, 23);
        }
    }
}
