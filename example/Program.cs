// The host's part: creates a builder by its type name, hands it the input's product and blocks,
// and prints each result of its Build as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using VellaTia.Builders;
using VellaTia.Common;

namespace VellaTia.Example
{
    /// <summary>
    /// Shape of the input file as JavaScriptSerializer maps it: a product, a record cap that stays
    /// null when the file leaves it out, and the blocks of key/value pairs.
    /// </summary>
    public class Input
    {
        public ProductInstance ProductInstance { get; set; }
        public int? MaxRecordCount { get; set; }
        public List<Dictionary<string, string>> Blocks { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: Example <environment uri> <builder type name> <input.json>");
                return;
            }

            var serializer = new JavaScriptSerializer();
            var input = serializer.Deserialize<Input>(File.ReadAllText(args[2]));
            var parseData = new ParseData<string>();
            // Each dictionary becomes one block of pairs, in the order the file lists the blocks.
            input.Blocks.ForEach(block => parseData.Values.Add(block.ToList()));

            IBuilder<string> builder = new BuilderFactory<string>().Create(args[1]);
            // All three builder settings are set here, before Build is called.
            builder.EnvironmentUri = new Uri(args[0]);
            builder.ProductInstance = input.ProductInstance;
            builder.MaxRecordCount = input.MaxRecordCount;

            foreach (var result in builder.Build(parseData))
            {
                // Each result is written as its own JSON line.
                Console.WriteLine(serializer.Serialize(result));
            }
        }
    }
}
