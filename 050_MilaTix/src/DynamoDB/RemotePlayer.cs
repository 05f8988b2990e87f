/*
 * Maps one item of the RemotePlayer table, keyed by the string DeviceKey that ClientDB.CreateTable
 * declares.
 */
using System;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;

namespace MilaTix.DynamoDB
{
    [DynamoDBTable("RemotePlayer")]
    public class RemotePlayer
    {
        [DynamoDBHashKey]
        public String DeviceKey { get; set; }
        public String DeviceName { get; set; } 
    }
}
