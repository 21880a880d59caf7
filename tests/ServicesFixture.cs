/*
 * Gives the test class one running services server and builders aimed at it. The constructor gets
 * a free loopback port from the OS by binding a TcpListener to port 0, releases it, and starts the
 * server there with an uploads folder named by a new GUID. Dispose stops the server and deletes
 * that folder with its contents. Parallel test runs are off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using VellaTia.Builders;
using VellaTia.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VellaTia.Builders.Tests
{
    // Starts the services stand-in on a free loopback port; the builders are joined as the example joins them.
    public class ServicesFixture : IDisposable
    {
        public readonly Uri EnvironmentUri;
        public readonly VellaTia.Services.Services Services;

        public ServicesFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Services = new VellaTia.Services.Services(string.Format("http://127.0.0.1:{0}/", port),
                Path.Combine(Path.GetTempPath(), "uploads-" + Guid.NewGuid()));
            // Builders get the /ssf path, while the server listens at the root and picks its
            // handler by how the path ends.
            EnvironmentUri = new Uri(string.Format("http://127.0.0.1:{0}/ssf", port));
        }

        public IBuilder<string> Create(string typeName, ProductInstance product, int? maxRecordCount = null)
        {
            var builder = new BuilderFactory<string>().Create("VellaTia.Builders." + typeName);
            builder.EnvironmentUri = EnvironmentUri;
            builder.ProductInstance = product;
            builder.MaxRecordCount = maxRecordCount;
            return builder;
        }

        public static ParseData<string> Blocks(params Dictionary<string, string>[] blocks)
        {
            var parseData = new ParseData<string>();
            foreach (var block in blocks)
                parseData.Values.Add(block.ToList());
            return parseData;
        }

        public void Dispose()
        {
            Services.Dispose();
            Directory.Delete(Services.UploadPath, true);
        }
    }
}
