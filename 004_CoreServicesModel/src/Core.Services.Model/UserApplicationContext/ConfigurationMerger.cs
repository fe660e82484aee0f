using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Merges configuration template with particular parameters.
    /// You must provide: parameter file path, template file path, output file path.
    /// <p>Template looks like:</p>
    /// 
    /// &lt;connectionStrings&gt; &lt;add name=&quot;TheConnectionString&quot; providerName=&quot;System.Data.SqlClient&quot; connectionString=
    /// &quot;Data Source={theServerName};Initial Catalog={theBase};Integrated Security=True&quot; /&gt; &lt;/connectionStrings&gt;
    ///
    /// <p>Parameter file looks like:</p>
    ///
    /// &lt;root&gt;
    ///     &lt;theServerName&gt;sampleServer&lt;/theServerName&gt;
    ///     &lt;theBase&gt;sampleBase&lt;/theBase&gt;
    /// &lt;/root&gt;
    /// </summary>
    internal class ConfigurationMerger
    {
        #region Constants

        const char ParameterDelimiter = '=';

        /// <summary>
        /// The lazy match makes "{a}{b}" yield two placeholders, not one. Every brace pair in the
        /// template is treated as a placeholder, including literal braces in the config text.
        /// </summary>
        const string ReplaceParameterRegExpression = @"\{(.+?)\}";

        #endregion

        #region Data Members

        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        private readonly char[] _parameterMarkers = new[] {'{', '}'};

        private string _templateText;

        private string _mergedConfig;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the parameter file path.
        /// </summary>
        /// <value>
        /// The parameter file path.
        /// </value>
        public string ParameterFilePath { get; set; }

        /// <summary>
        /// Gets or sets the template file path.
        /// </summary>
        /// <value>
        /// The template file path.
        /// </value>
        public string TemplateFilePath { get; set; }

        /// <summary>
        /// Gets or sets the output file path.
        /// </summary>
        /// <value>
        /// The output file path.
        /// </value>
        public string OutputFilePath { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Merges the configuration template with parameters.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void MergeConfiguration()
        {
            // Both inputs must be read before replacement. The parameters dictionary is never
            // cleared, so a second call on the same instance hits duplicate keys and throws.
            ReadParameters();
            ReadTemplate();
            MergeParametersWithTemplate();
        }

        /// <summary>
        /// Updates the output configuration file.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void UpdateOutputConfiguration()
        {
            // Nothing is written before MergeConfiguration has run, or when the merge produced an
            // empty text, so the existing file stays as it was.
            if (string.IsNullOrEmpty(_mergedConfig))
            {
                return;
            }

            try
            {
                File.WriteAllText(OutputFilePath, _mergedConfig);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error occured while writing merged configuration to file: {0}.", OutputFilePath), e);
            }
            
        }

        /// <summary>
        /// Reads all parameters from the parameters file.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        private void ReadParameters()
        {
            try
            {
                var xDocument = XElement.Load(ParameterFilePath);
                // Descendants covers nested elements at every depth, keyed by local name without
                // namespace, and a parent's value is the joined text of its children. A repeated
                // name makes Add throw.
                foreach (var parameter in xDocument.Descendants())
                {
                    _parameters.Add(parameter.Name.LocalName, parameter.Value);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error occured while reading configuration parameters from file: {0}.", ParameterFilePath), e);
            }
        }

        /// <summary>
        /// Reads the configuration file template.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        private void ReadTemplate()
        {
            try
            {
                _templateText = File.ReadAllText(TemplateFilePath);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Error occured while reading configuration template from file: {0}.", TemplateFilePath), e);
            }
        }

        /// <summary>
        /// Replaces all template parameters with their values.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        private void MergeParametersWithTemplate()
        {
            try
            {
                // Each whole match, braces included, is passed to GetParameter.
                _mergedConfig = Regex.Replace(_templateText, ReplaceParameterRegExpression, m => GetParameter(m.Value));
            }
            catch (Exception e)
            {
                throw new Exception("Error occured while replacing configuration parameters in configuration template.", e);
            }
            
        }

        /// <summary>
        /// Returns the value of the parameter named in a template placeholder.
        /// </summary>
        /// <param name="name">A template placeholder, e.g. {db_server}.</param>
        /// <returns>Parameter value.</returns>
        private string GetParameter(string name)
        {
            var key = ExtractKeyName(name);
            // Keys are case-sensitive. An unknown key yields null, which removes the placeholder
            // from the output.
            return (_parameters.ContainsKey(key)) ? _parameters[key] : null;
        }

        private string ExtractKeyName(string templateParameter)
        {
            // Strips every leading and trailing brace, so "{{x}" also gives "x".
            return templateParameter.Trim(_parameterMarkers);
        }

        #endregion
    }
}
