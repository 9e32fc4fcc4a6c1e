/*
 * Joins the first two arguments with a colon and passes the result to Process.Start.
 */
using System;
using System.Diagnostics;

namespace cti
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Process.Start(args[0] + ":" + args[1]);
            } catch (Exception ex)
            {
                // Fewer than two arguments also end up here, and Console.Read keeps the message
                // visible until input arrives.
                Console.Write(ex.Message);
                Console.Read();
            }
        }
    }
}
