/*
 * Orders switch port names of the form portA.B.C by turning each name into a single integer and
 * comparing those integers, so CompareTwoPorts can serve as a sort comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenroNia
{
    class PRIRETIASwitchPortSorter
    {
        static (bool success, int portNumber) PortToNumber(string port)
        {
            int ret;
            if (port.StartsWith("port"))
            {
                // Removing the four-character prefix leaves, for example, "1.0.12", which is split
                // into its three dot-separated parts.
                string[] stack_unit_port = port.Remove(0, 4).Split('.');
                if(stack_unit_port.Count() != 3)
                {
                    TallaDex.Logger.Error("Port, " + port + ", does not contain 3 parts.");
                    return (false, 0);
                }
                try
                {
                    // The weights pack the parts into one number: port1.0.12 gives 1000000 + 0 +
                    // 12 = 1000012, which keeps the order right while the second and third parts
                    // stay below 1000.
                    ret = 1000000 * Int32.Parse(stack_unit_port[0]);
                    ret += 1000 * Int32.Parse(stack_unit_port[1]);
                    ret += 1 * Int32.Parse(stack_unit_port[2]);
                }
                catch
                {
                    TallaDex.Logger.Error("Unable to parse port " + port);
                    return (false, 0);
                }               
            }
            else
            {
                TallaDex.Logger.Error("Port, " + port + ", does not start with port");
                return (false, 0);
            }
            return (true, ret);
        }

        static public int CompareTwoPorts(string p1, string p2)
        {
            (bool success, int portNumber) t1 = PortToNumber(p1);
            (bool success, int portNumber) t2 = PortToNumber(p2);

            if(t1.success == false || t2.success == false)
            {
                // If either name fails to parse, the pair is reported as equal.
                return 0;
            }
            return t1.portNumber.CompareTo(t2.portNumber);
        }
    }
}
