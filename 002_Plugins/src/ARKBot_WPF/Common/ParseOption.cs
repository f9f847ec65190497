using System.Collections.Generic;

namespace App.Logging
{
	/// <summary>
	/// Holds an argument name for parsing, default value, and whether the arg should be parsed or not
	/// </summary>
	public class OptionSpec
	{
		/// <summary>
		/// Argument name
		/// </summary>
		public string LongName;

		/// <summary>
		/// The short hand version of an argument
		/// </summary>
		public string ShortName;

		/// <summary>
		/// Default value to be parsed.
		/// </summary>
		public string DefaultValue;

		/// <summary>
		/// Is a value required for the argument? (the next value after the argument)
		/// </summary>
		public bool Required;

		/// <summary>
		/// Description of what the argument does overall
		/// </summary>
		public string Description;

		/// <summary>
		/// Disable a value from being parseable. Hide it.
		/// </summary>
		public bool Hidden;

		/// <summary>
		/// List representing the values 1 - n of this option. 
		/// ex -blah 1 2 3 4 ...
		/// </summary>
		public List<string> values;

		/// <summary>
		/// Constructor to build the option object.
		/// </summary>
		/// <param name="Long">Long name of argument to parse</param>
		/// <param name="Short">Short name of argument to parse</param>
		/// <param name="req">Is a value required after the argument?</param>
		/// <param name="def">Default value if no value was parsed.</param>
		/// <param name="desc">Description of the argument</param>
		/// <param name="valuesList">Null or an explicit list of allowed values for the parsed option</param>
		public OptionSpec(string Long, string Short, bool req, List<string> valuesList, string def, string desc)
		{
			LongName = Long;
			ShortName = Short;
			Required = req;
			DefaultValue = def;
			Description = desc;
			values = valuesList;
		}
	}
}
