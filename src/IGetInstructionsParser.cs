/*
 * Contract that parses text into a Uri and exposes a success flag.
 */
using System;

namespace BradaNex
{
	public interface IGetInstructionsParser
	{
		void Parse(string input);
		bool ParsedOK { get; set; }
		Uri ParsedResult { get; set; }
	}
}
