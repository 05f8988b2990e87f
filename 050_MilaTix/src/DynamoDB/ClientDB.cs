/*
 * Holds one DynamoDB client and offers table setup and object-persistence calls on it. Current
 * hands out a shared instance built lazily. CreateTable and DeleteTable check the table list
 * before acting. Save, Query and Delete each open a new DynamoDBContext over the same client,
 * mapping classes such as RemotePlayer through their attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;

namespace MilaTix.DynamoDB
{
    /// <summary>
    /// Thin wrapper over a DynamoDB client in the EU West 1 region, or at the endpoint the SDK's
    /// setting AWS_ENDPOINT_URL_DYNAMODB names.
    /// </summary>
    public class ClientDB
    {
        /// <summary>
        /// Created once in the constructor and shared by every table and item call of this
        /// instance.
        /// </summary>
        private AmazonDynamoDBClient _client;

        //singleton instance
        private static object _locker = new object();
        private static ClientDB _current = null;
        public static ClientDB Current
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building one.
                if (_current == null)
                {

                    lock (_locker)
                    {
                        if (_current == null)
                        {
                            _current = new ClientDB();
                        }
                    }
                }
                return _current;

            }
        }

        /// <summary>
        /// Public, so callers may still build separate instances beside the shared Current one.
        /// </summary>
        public ClientDB()
        {
            var config = new AmazonDynamoDBConfig { RegionEndpoint = Amazon.RegionEndpoint.EUWest1 };
            string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_DYNAMODB");
            if (!String.IsNullOrEmpty(endpoint))
            {
                config.ServiceURL = endpoint;
            }
            _client = new AmazonDynamoDBClient(config);
        }

        /// <summary>
        /// Does nothing when the table name is already listed, so it can be called at every start.
        /// The new table's only key is DeviceKey, a string hash key, matching RemotePlayer's
        /// mapping, with 10 read and 10 write capacity units.
        /// </summary>
        public void CreateTable(String tableName)
        {
            List<String> tableNames = _client.ListTables().TableNames;
            if (!tableNames.Contains(tableName))
            {
                _client.CreateTable(new CreateTableRequest
                {
                    TableName = tableName,
                    ProvisionedThroughput = new ProvisionedThroughput
                    {
                        ReadCapacityUnits = 10,
                        WriteCapacityUnits = 10
                    },
                    KeySchema = new List<KeySchemaElement>() { 
                        new KeySchemaElement(){ AttributeName = "DeviceKey",KeyType = "HASH"}
                    },
                    AttributeDefinitions = new List<AttributeDefinition>() {
                        new AttributeDefinition(){ AttributeName = "DeviceKey", AttributeType = "S"}
                    }
                });
            }
        }

        /// <summary>
        /// A missing table is skipped, so a second delete of the same name never reaches
        /// DeleteTable.
        /// </summary>
        public void DeleteTable(String tableName)
        {
            List<String> tableNames = _client.ListTables().TableNames;
            if (tableNames.Contains(tableName))
            {
                _client.DeleteTable(new DeleteTableRequest { TableName = tableName });
            }
        }

        public void Save<T>(T obj)
        {
            // The context finds T's table and key through its DynamoDB attributes and stores obj
            // under its hash key value.
            DynamoDBContext context = new DynamoDBContext(_client);
            context.Save<T>(obj);
        }

        /// <summary>
        /// The items with this hash key value: on a hash-only table, the one item a Load finds.
        /// </summary>
        public IEnumerable<T> Query<T>(Object key)
        {
            DynamoDBContext context = new DynamoDBContext(_client);
            T item = context.Load<T>(key);
            // A missing item gives an empty sequence rather than a null element, so callers can
            // enumerate without checking.
            return item == null ? Enumerable.Empty<T>() : new[] { item };
        }

        public void Delete<T>(T obj)
        {
            DynamoDBContext context = new DynamoDBContext(_client);
            context.Delete<T>(obj);
        }

    }
}
