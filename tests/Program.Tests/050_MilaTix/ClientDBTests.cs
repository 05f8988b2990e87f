/*
 * Checks that ClientDB can create a DynamoDB table, save an item and read it back, using the local
 * moto server started by MotoS3Fixture. The test points the SDK's DynamoDB endpoint at that server
 * through environment variables, creates the RemotePlayer table, saves one item and queries it by
 * key.
 */
using System;
using System.Linq;
using MilaTix.DynamoDB;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// ClientDB against the moto server of MotoS3Fixture (moto serves DynamoDB too), reached
    /// through the SDK's endpoint setting AWS_ENDPOINT_URL_DYNAMODB.
    /// </summary>
    [Collection("S3")]
    public class ClientDBTests : IClassFixture<MotoS3Fixture>
    {
        readonly MotoS3Fixture _moto;

        public ClientDBTests(MotoS3Fixture moto)
        {
            _moto = moto;
        }

        [Fact]
        public void RemotePlayerTable_IsCreated_AndItsItemReadBack()
        {
            // These variables are set before ClientDB is constructed so that the client it builds
            // reaches the local server. The keys are placeholder values for that server.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB", _moto.Endpoint);
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
            try
            {
                var db = new ClientDB();
                db.CreateTable("RemotePlayer");
                db.Save(new RemotePlayer { DeviceKey = "device-1", DeviceName = "Hall" });

                // Query by the key "device-1" must return exactly one item, which Single enforces,
                // and its DeviceName must be the saved "Hall".
                Assert.Equal("Hall", db.Query<RemotePlayer>("device-1").Single().DeviceName);
            }
            finally
            {
                // The endpoint is cleared even when an assertion fails, so later code goes back to
                // the SDK's normal DynamoDB endpoint.
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB", null);
            }
        }
    }
}
