using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using miui.Properties;

namespace TeltaTro.MelsaNex.Controls.Layout
{
	// This class contain nested volatile types that may change without notice,
	// since they're exposed via XML serialization.
	public class SmartTextEvaluator
	{
		#region Public

		/// <summary>
		/// Collection of Smart-Text-only Aliases which are available to be serialized.
		/// </summary>
		[Serializable]
		[XmlRoot("MI_SmartText_Aliases", IsNullable = false)]
		public class SmartTextAliases
		{
			/// <summary>
			/// The Smart-Text-only Alias Array.
			/// </summary>
			[XmlElement("Alias")]
			// ReSharper disable once FieldCanBeMadeReadOnly.Global
			public Alias[] Aliases;
		}

		/// <summary>
		/// A type of Alias which is available to be serialized.
		/// </summary>
		[Serializable]
		[XmlType(AnonymousType = true)]
		public class Alias
		{
			/// <summary>
			/// The name of the Alias.
			/// </summary>
			[XmlAttribute("name")]
			// ReSharper disable once FieldCanBeMadeReadOnly.Global
			public string Name;

			/// <summary>
			/// Description of the expression which evaluates to replace the value retrieved using this Alias.
			/// </summary>
			[XmlAttribute("description")]
			// ReSharper disable once FieldCanBeMadeReadOnly.Global
			public string Description;

			/// <summary>
			/// The MapBasic expression whose evaluated value will replace the value retrieved using this Alias.
			/// </summary>
			[XmlText]
			// ReSharper disable once FieldCanBeMadeReadOnly.Global
			public string Expression;
		}

		public class AliasDictionary : ICollection<Alias>
		{
			private Dictionary<string, Alias> _dictionary;

			// Case-insensitive comparator for the dictionary.
			private static StringComparer _stringComparer => StringComparer.InvariantCultureIgnoreCase;
			/// <summary>
			/// A new empty dictionary on every access, always using the case-insensitive comparer.
			/// </summary>
			private static Dictionary<string, Alias> _newDictionary => new Dictionary<string, Alias>(_stringComparer);

			private const string _predefinedAliasesXml = @"<?xml version = ""1.0"" encoding = ""utf-8""?>
				<MI_SmartText_Aliases xmlns:xsi = ""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd = ""http://www.w3.org/2001/XMLSchema"">
					<Alias name = ""Date"" description = ""Default date format."">FormatDate$(CurDate())</Alias>
					<Alias name = ""Time"" description = ""Displays hours, minutes and AM/PM."">FormatTime$(CurTime(), ""h:mm tt"")</Alias>
					<Alias name = ""ShortTime"" description = ""Displays hours, minutes in 24-Hour notation."">FormatTime$(CurTime(), ""HH:mm"")</Alias>
					<Alias name = ""LongTime"" description = ""Displays hours, minutes, seconds and AM/PM."">FormatTime$(CurTime(), ""h:mm:ss tt"")</Alias>
					<Alias name = ""Copyright"" description = ""Current copyright notice."">""Copyright © ""+Year(CurDate())</Alias>
					<Alias name = ""MelsaNexVersion"" description = ""Full version number of the currently running TeltaTro Pro."">SystemInfo(19)</Alias>
					<Alias name = ""Page"" description = ""Display the current Layout page number."">LayoutInfo(CurContext(1),12)</Alias>
					<Alias name = ""Pages"" description = ""Display the total number of Layout pages."">LayoutInfo(CurContext(1),11)</Alias>
					<Alias name = ""ItemName"" description = ""Display the frame's Name property."">LayoutItemInfo(CurContext(1),CurContext(3),14)</Alias>
					<Alias name = ""Author"" description = ""Originator's name."">""Your name""</Alias>
					<Alias name = ""User"" description = ""Current user's name."">Env$(""USERNAME"")</Alias>
					<Alias name = ""Computer"" description = ""Computer name."">Env$(""COMPUTERNAME"")</Alias>
					<Alias name = ""Company"" description = ""Company name."">""Your company name""</Alias>
				</MI_SmartText_Aliases>";


			#region Constructors
			/// <summary>
			/// Create a new dictionary using the internal predefined aliases XML stream.
			/// </summary>
			public AliasDictionary()
			{
				// An XML root with no Alias elements yields null, which becomes an empty
				// dictionary.
				_dictionary = LoadFromXmlString(_predefinedAliasesXml) ?? _newDictionary;
			}

			/// <summary>
			/// Load the aliases from a file.
			/// </summary>
			/// <param name="xmlFilename">Path of file containing the aliases.</param>
			public AliasDictionary(string xmlFilename)
			{
				_dictionary = LoadFromXmlFile(xmlFilename) ?? _newDictionary;
			}

			/// <summary>
			/// Create a new dictionary from an enumerable sequence of aliases.
			/// </summary>
			/// <param name="aliases">The aliases to be placed in the dictionary.</param>
			public AliasDictionary(IEnumerable<Alias> aliases)
			{
				// ToDictionary throws on duplicate names (compared case-insensitively) and on a
				// null Name.
				_dictionary = ((aliases == null) ? null : aliases.ToDictionary(@alias => @alias.Name, _stringComparer)) ?? _newDictionary;
			}

			#endregion Constructors


			/// <summary>
			///   Return the expression for a named Alias.
			/// </summary>
			/// <param name="name">The name of the Alias.</param>
			/// <returns>The expression for its value.</returns>
			public string this[string name]
			{
				// Throws KeyNotFoundException for an unknown name; use Contains first if absence
				// is expected.
				get { return _dictionary[name].Expression; }
				set { _dictionary[name].Expression = value; }
			}

			/// <summary>
			///   Return the description for a named Alias.
			/// </summary>
			/// <param name="name">The name of the Alias.</param>
			/// <returns>The description of its expression, or an empty string if no description is available.</returns>
			public string Description(string name) => Contains(name) ? _dictionary[name].Description : string.Empty;

			/// <summary>
			///   Alter the expression and description of an existing Alias.
			/// </summary>
			/// <param name="name">The name to use in constructing the alias substitution string.</param>
			/// <param name="expression">The expression to be evaluated and substituted for the alias.</param>
			/// <param name="description">The description of the expression.</param>
			public void Set(string name, string expression, string description = null)
			{
				if (name == null) throw new ArgumentNullException(nameof(name));
				if (string.IsNullOrEmpty(expression)) throw new ArgumentException(nameof(expression));

				// Only modifies an existing alias; an unknown name throws KeyNotFoundException
				// rather than adding one.
				var Alias = _dictionary[name];
				Alias.Expression = expression;
				Alias.Description = description;
			}

			#region ICollection interface

			/// <summary>
			///   Return an enumerator for the Aliases collection.
			/// </summary>
			/// <returns>An enumerator over the collection.</returns>
			public IEnumerator<Alias> GetEnumerator() => _dictionary.Values.GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

			/// <summary>
			///   Add an Alias to the dictionary
			/// </summary>
			/// <param name="alias">The Alias to be added.</param>
			public void Add(Alias alias)
			{
				if (alias == null) throw new ArgumentNullException(nameof(alias));

				// Throws ArgumentException if an alias with the same name, ignoring case, is
				// already present.
				_dictionary.Add(alias.Name, alias);
			}

			/// <summary>
			///   Add a new Alias to the collection.
			/// </summary>
			/// <param name="name">The name to use in constructing the alias substitution string.</param>
			/// <param name="expression">The expression to be evaluated and substituted for the alias.</param>
			/// <param name="description">The description of the expression.</param>
			public void Add(string name, string expression, string description = null)
			{
				if (name == null) throw new ArgumentNullException(nameof(name));
				if (string.IsNullOrEmpty(expression)) throw new ArgumentException(nameof(expression));

				Add(new Alias() {Name = name, Expression = expression, Description = description});
			}

			/// <summary>
			///   Clear all Aliases in the collection.
			/// </summary>
			public void Clear() { _dictionary.Clear(); }

			/// <summary>
			///   Return whether an Alias with the specified name is in the collection.
			/// </summary>
			/// <param name="name">The name of the Alias.</param>
			/// <returns>True if the value is found, false if not.</returns>
			public bool Contains(string name) => _dictionary.ContainsKey(name);

			/// <summary>
			///   Return whether the value is contained by the collection.
			/// </summary>
			/// <param name="alias">The value to search for.</param>
			/// <returns>True if the alias is found, false if not.</returns>
			public bool Contains(Alias alias) => _dictionary.ContainsValue(alias);

			/// <summary>
			///   Copy the Aliases collection to an array.
			/// </summary>
			/// <param name="array">The array to copy into.</param>
			/// <param name="arrayIndex">The index in the array at which copying begins.</param>
			public void CopyTo(Alias[] array, int arrayIndex)
			{
				_dictionary.Values.CopyTo(array, arrayIndex);
			}

			/// <summary>
			///   Remove the specified Alias from the collection.
			/// </summary>
			/// <param name="alias">The Alias to remove.</param>
			/// <returns>True if the Alias is found and removed, false if not.</returns>
			public bool Remove(Alias alias)
			{
				if (alias == null) throw new ArgumentNullException(nameof(alias));

				// Removes by name, so any alias with a matching name is removed even if it is a
				// different instance.
				return Remove(alias.Name);
			}

			/// <summary>
			///   Remove the specified alias from the collection.
			/// </summary>
			/// <param name="name">The name of the Alias to remove.</param>
			/// <returns>True if the Alias is found and removed, false if not.</returns>
			public bool Remove(string name)
			{
				if (name == null) throw new ArgumentNullException(nameof(name));

				return _dictionary.Remove(name);
			}

			/// <summary>
			///   Return the number of Aliases currently in the collection.
			/// </summary>
			public int Count => _dictionary.Count;

			/// <summary>
			///   Return that the collection is not read-only.
			/// </summary>
			public bool IsReadOnly => false;

			#endregion ICollection interface

			#region Serializer

			/// <summary>
			/// Read a dictionary of aliases from an XML reader.
			/// </summary>
			private static Dictionary<string, Alias> LoadFromReader(TextReader xmlStream)
			{
				Dictionary<string, Alias> dictionary = null;

				// The reader is disposed here, so callers pass ownership of it.
				using (xmlStream)
				{
					var serializer = new XmlSerializer(typeof (SmartTextAliases));
					// ReSharper disable once AssignNullToNotNullAttribute
					var aliases = serializer.Deserialize(xmlStream) as SmartTextAliases;
					if (aliases?.Aliases != null)
						dictionary = aliases.Aliases.ToDictionary(@alias => @alias.Name, _stringComparer);
				}

				return dictionary;
			}

			private static Dictionary<string, Alias> LoadFromXmlString(string xmlString) => LoadFromReader(new StringReader(xmlString));
			private static Dictionary<string, Alias> LoadFromXmlFile(string xmlFilename) => LoadFromReader(new StreamReader(xmlFilename));

			/// <summary>
			/// Load the contents of an Xml file into the dictionary.
			/// </summary>
			/// <param name="xmlFilename">The file name whose contents are to be loaded.</param>
			public void Load(string xmlFilename) { _dictionary = LoadFromXmlFile(xmlFilename) ?? _newDictionary; }

			/// <summary>
			/// Save the contents of the dictionary to a new Xml file.
			/// </summary>
			/// <param name="xmlFilename">The file name whose contents are to be overwritten.</param>
			public void Save(string xmlFilename)
			{
				try
				{
					using (var textWriter = new StreamWriter(xmlFilename))
					{
						var serializer = new XmlSerializer(typeof(SmartTextAliases));
						// ReSharper disable once PossibleNullReferenceException
						serializer.Serialize(textWriter, new SmartTextAliases {Aliases = _dictionary.Values.ToArray()});
					}
				}
				catch
				{
					// MI_SmartText_Aliases.xml is unusable or inaccessible: do nothing.
					// Should we log this error?  No: this is not a critical error.
				}
			}

			#endregion Serializer
		}

		/// <summary>
		///   Type of exception raised when SmartText evaluation fails.  We add the name of the expression associated with
		///   the error -- until now, the error messages provided no indication of which element had a bad expression in it.
		/// </summary>
		public class SmartTextException : Exception
		{
			public string AbbreviatedMessage
			{
				get
				{
					// Empty unless the inner exception carries an error code.
					var externalInnerException = InnerException as ExternalException;

					return (externalInnerException == null)
						? string.Empty
						: string.Format(Properties.Resource.SmartText_Error_Content, externalInnerException.ErrorCode);
				}
			}

			public SmartTextException(string expression, Exception innerException) : base(BuildMessage(expression, innerException), innerException)
			{}

			private static string BuildMessage(string expression, Exception innerException)
			{
				var strBuilder = new StringBuilder(string.Format(Properties.Resource.SmartText_Error_Evaluating, expression));

				var externalInnerException = innerException as ExternalException;
				if (externalInnerException != null)
				{
					strBuilder.Append(Environment.NewLine);
					strBuilder.Append(string.Format(Properties.Resource.SmartText_Error_Message, externalInnerException.ErrorCode, externalInnerException.Message));
				}

				return strBuilder.ToString();
			}
		}

		#endregion Public

		private readonly Regex _expressionRegex = new Regex(_matchExpression);
		private readonly Regex _escapeExpressionRegex = new Regex(_escapeExpression);

		/// <summary>
		/// Matches $mb{...} (case-insensitive "mb") unless preceded by a backslash; the lazy .*?
		/// stops at the first closing brace, so an expression cannot itself contain "}".
		/// </summary>
		private const string _matchExpression = @"(?<!\\)\$[mM][bB]\{(.*?)\}";
		/// <summary>
		/// Finds escaped \$mb{...}; group 1 is the two characters "\$", which are later turned back
		/// into "$" so the literal text survives.
		/// </summary>
		private const string _escapeExpression = @"(\\\$)[mM][bB]\{(.*?)\}";

		private readonly SmartTextPreprocessor _smartTextPreprocessor = new SmartTextPreprocessor();

		/// <summary>
		///   The single shared evaluator.
		/// </summary>
		public static SmartTextEvaluator Instance { get; } = new SmartTextEvaluator();

		// Access only through Instance
		private SmartTextEvaluator() { }

		/// <summary>
		/// Reloads the user alias file if it changed before returning the shared dictionary.
		/// </summary>
		public AliasDictionary GetUserSmartTextAliases(Controllers.ILayoutController controller) => _smartTextPreprocessor.GetUserAliases(controller);


		/// <summary>
		///   Return whether a given text string contains a SmartText expression.
		/// </summary>
		/// <param name="text">The text to be examined for an expression.</param>
		/// <returns>True if the expression is found, false if not.</returns>
		public bool ContainsExpression(string text) => _expressionRegex.Matches(text).Count > 0 || _smartTextPreprocessor.ContainsAlias(text);

		/// <summary>
		/// Search for and evaluate all SmartText expressions that are found.
		/// </summary>
		/// <param name="text">Text to be evaluated, including expressions to be evaluated.</param>
		/// <param name="controller">Layout-controller interface which provides direct access to MapBasic expression evaluation in the Layout.</param>
		/// <returns>The evaluated text.</returns>
		public string EvaluateSmartText(string text, Controllers.ILayoutController controller)
		{
			if (controller == null) throw new ArgumentNullException(nameof(controller));

			// Do not evaluate empty strings; this also avoids a spurious error if text is empty.
			if (text != null)
			{
				// Substitute aliases for expressions.
				try
				{
					// Aliases are expanded first because each one becomes a $mb{...} expression
					// that the loop below then evaluates.
					text = _smartTextPreprocessor.PreprocessSmartText(text, controller);
				}
				catch (Exception exc) when (!(exc is SmartTextException))
				{
					// Any SmartTextException from the preprocessor passes through unchanged so its
					// own expression name is kept; other errors are wrapped here.
					throw new SmartTextException(exc.Message, exc);
				}

				// Pass result of alias evaluation to MapBasic interface for evaluating expressions, replacing each result in the evaluated text string.
				// The indexes will remain valid as the replacements are done from back to front.
				foreach (var match in _expressionRegex.Matches(text).Cast<Match>().Reverse())
				{
					// Replace each match with its evaluated value.
					try
					{
						// Matches are taken from the text before any replacement, so working from
						// the last match back keeps each earlier match's Index valid; a forward
						// loop would shift later indexes by each length change.
						text = text.Remove(match.Index, match.Length).Insert(match.Index, EvaluateExpression(match.Groups[1].Value, controller));
					}
					catch (Exception exc)
					{
						throw new SmartTextException(match.Groups[1].Value, exc);
					}
				}

				// Readjust escape sequences.
				text = _escapeExpressionRegex.Matches(text).Cast<Match>().Aggregate(text, (current, match) => current.Replace(match.Groups[1].Value, "$"));
			}

			return text;
		}

		/// <summary>
		///   Use the MapBasic interface to evaluate an expression.
		/// </summary>
		/// <param name="mapBasicExpression">The MapBasic expression to evaluate.</param>
		/// <param name="controller">Layout controller.</param>
		/// <returns>Value of expression</returns>
		private static string EvaluateExpression(string mapBasicExpression, Controllers.ILayoutController controller) => controller.EvalMapBasicCommand(mapBasicExpression, false, false);

		internal class SmartTextPreprocessor
		{
			/// <summary>
			/// Alias form is ${name}, not preceded by a backslash; the name ends at the first "}".
			/// </summary>
			private const string _matchAlias = @"(?<!\\)\${(.*?)\}";
			/// <summary>
			/// Group 1 is "\${"; after substitution it is replaced by "${" so an escaped alias
			/// shows literally.
			/// </summary>
			private const string _escapeAlias = @"(\\\${).*?}";

			private readonly Regex _aliasRegex = new Regex(_matchAlias);
			private readonly Regex _escapeAliasRegex = new Regex(_escapeAlias);
			private DateTime _fileTimeStamp = DateTime.MinValue;

			public SmartTextEvaluator.AliasDictionary GetUserAliases(Controllers.ILayoutController controller)
			{
				LoadUserAliases(controller.SmartTextUserAliasFile, controller);
				return _userAliases;
			}

			public bool ContainsAlias(string text) => _aliasRegex.Matches(text).Count > 0;

			private SmartTextEvaluator.AliasDictionary _userAliases { get; set; }

			private void LoadUserAliases(string filePath, Controllers.ILayoutController controller)
			{
				if (File.Exists(filePath))
				{
					var lastWriteTime = File.GetLastWriteTime(filePath);
					// The file is reread only when its last write time is newer than the last
					// successful load, so unchanged files are not parsed again.
					if (lastWriteTime > _fileTimeStamp)
					{
						// Fall back to internal aliases if the file is bad.
						try
						{
							_userAliases = new SmartTextEvaluator.AliasDictionary(filePath);
						}
						catch (Exception exc)
						{
							_userAliases = new SmartTextEvaluator.AliasDictionary();
							var message = string.Format(Resources.SmartText_BadXml, filePath, exc.Message);
							controller.ShowNotification(message, 5000, true);
						}

						// Set even when parsing failed, so a bad file is reported once rather than
						// on every evaluation until it is edited again.
						_fileTimeStamp = lastWriteTime;
					}
				}
				else
				{
					// Initialize the alias list and save it.
					_userAliases = new SmartTextEvaluator.AliasDictionary();
					// A missing file is created with the built-in aliases; Save swallows errors,
					// so an unwritable path leaves the in-memory defaults in use.
					_userAliases.Save(filePath);
				}
			}

			/// <summary>
			///   Search for and substitute all user-defined replacement strings.  This allows a company to provide a custom set
			///   of aliases to their users.  Performance is not an issue -- it is done once when the file is
			///   reloaded.
			/// </summary>
			/// <param name="text">Layout text string which may contain aliases.</param>
			/// <param name="controller">Layout controller.</param>
			/// <returns>Text with all predefined aliases replaced.</returns>
			public string PreprocessSmartText(string text, Controllers.ILayoutController controller)
			{
				// Do not evaluate empty strings; this also avoids a spurious error if text is empty.
				if (text != null)
				{
					var userXmlLoaded = false;

					// Same back-to-front rule as for expressions: each replacement changes the
					// text length, so earlier indexes stay valid only if later matches are
					// replaced first.
					foreach (var match in _aliasRegex.Matches(text).Cast<Match>().Reverse())
					{
						// Replace each alias.
						var alias = match.Groups[1].Value;
						try
						{
							// Reload check happens at most once per call and only when the text
							// contains an alias.
							if (!userXmlLoaded)
							{
								// Once per preprocessing attempt, only reload the XML if it has changed.
								userXmlLoaded = true;

								// Load lazily.
								LoadUserAliases(controller.SmartTextUserAliasFile, controller);
							}

							// Write result back to Layout.
							text = text.Remove(match.Index, match.Length).Insert(match.Index, LookupAlias(alias));
						}
						catch (SystemException e)
						{
							// Lookup failures surface with error code 301, which
							// AbbreviatedMessage and BuildMessage read through
							// ExternalException.ErrorCode.
							throw new SmartTextEvaluator.SmartTextException(alias, new ExternalException(e.Message, 301));
						}
					}

					// Readjust escape sequences.
					text = _escapeAliasRegex.Matches(text).Cast<Match>().Aggregate(text, (current, match) => current.Replace(match.Groups[1].Value, "${"));
				}

				return text;
			}

			/// <summary>
			///   Encapsulate an expression so that it will be evaluated when SmartText forwards it to the TeltaTro-Pro interface.
			/// </summary>
			/// <param name="alias">Alias for which a replacement text is to be determined.</param>
			/// <param name="aliasDictionary">Dictionary in which the alias is looked up.</param>
			/// <returns>The SmartText expression for the alias.</returns>
			private static string ReplaceAlias(string alias, SmartTextEvaluator.AliasDictionary aliasDictionary) => "$mb{" + aliasDictionary[alias] + "}";

			/// <summary>
			/// Alias lookup on user XML.
			/// </summary>
			private string LookupAlias(string alias)
			{
				try
				{
					return ReplaceAlias(alias, _userAliases);
				}
				catch (System.Collections.Generic.KeyNotFoundException e)
				{
					// Missing alias names raise KeyNotFoundException from the indexer; rethrown as
					// SystemException so PreprocessSmartText's catch wraps it with the alias name.
					throw new SystemException(@"{" + alias + "} " + e.Message, e);
				}
			}
		}
	}
}
