/*
 * Data holder for an uploaded solution file; Content returns its stream when called.
 */
using System;
using Lanmeno.Beltaro.Server.API.Interfaces;


namespace Lanmeno.Beltaro.Server.API {
	public class UploadedSolutionFile : IUploadedSolutionFile {

		public string Name { get; set; }
		public string FileName { get; set; }
		public Func<System.IO.Stream> Content { get; set; }
	}
}
