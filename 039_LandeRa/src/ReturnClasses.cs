/*
 * Plain data shapes for service replies and storage descriptions: a success flag, error code,
 * title and message, and the storage involved. ResultV2 and its storage type repeat the first pair
 * and add the SizeIfx and SizeJson counters.
 */
using System;
using System.Collections.Generic;

namespace LandeRa
{
	public class Result
	{
		public bool result { get; set; }
		public string errorCode { get; set; }
		public string errorTitle { get; set; }
		public string errorMessage { get; set; }
		public TelveFenMCStorage storage { get; set; }
	}

	public class TelveFenMCStorage
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public int Order { get; set; }
		public bool IsDefault { get; set; }
		public long TotalSpace { get; set; }
		public long UsedSpace { get; set; }
		public int Status { get; set; }
		public bool IsPrivate { get; set; }
		public bool IsReadOnly { get; set; }
		public string StorageType { get; set; }
		public string Configuration { get; set; }
	}

	public class ResultV2
	{
		public bool result { get; set; }
		public string errorCode { get; set; }
		public string errorTitle { get; set; }
		public string errorMessage { get; set; }
		public TelveFenMCStorageV2 storage { get; set; }
	}

	public class TelveFenMCStorageV2
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public int Order { get; set; }
		public bool IsDefault { get; set; }
		public long TotalSpace { get; set; }
		public long UsedSpace { get; set; }
		public int Status { get; set; }
		public bool IsPrivate { get; set; }
		public bool IsReadOnly { get; set; }
		public string StorageType { get; set; }
		public string Configuration { get; set; }
		public Int64 SizeIfx{ get; set; }
		public Int64 SizeJson { get; set; }
	}

	public class TelveFenMCConfiguration
	{
		public DateTime Date { get; set; }
		/// <summary>
		/// Initialized at construction, so a fresh configuration has an empty list, not null.
		/// </summary>
		public List<TelveFenMCStorage> Storages = new List<TelveFenMCStorage>();
	}

	public class ExperienceStatus
	{
		public bool result { get; set; }
		public string status { get; set; }
		/// <summary>
		/// Transfer counts arrive as strings and must be parsed before any arithmetic.
		/// </summary>
		public string bytestotransfer { get; set; }
		public string bytestransferred { get; set; }
	}
}
