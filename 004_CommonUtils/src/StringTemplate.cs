/*
 * Fills text templates by replacing each {expression} with a value from registered variables or
 * functions. Render finds each brace pair and passes its content to GetExpressionStringValue,
 * which sends expressions starting with "!" to a function and the rest to a variable lookup. A
 * variable expression begins with the variable's name, and any ".Property" or "[index]" after it
 * is resolved by OldReflectionHelper.GetSubPropertyValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using ZALRIRO.Common.Utils.Extensions;

namespace Common.Utils
{
    public class StringTemplate
    {
        readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        readonly Dictionary<string, Func<string[], object>> _funcs = new Dictionary<string, Func<string[], object>>();

        public void AddVariable(string name, object variable)
        {
            // Dictionary.Add throws on a duplicate name; ReplaceVariable overwrites instead.
            _variables.Add(name, variable);
        }

        public void ReplaceVariable(string name, object variable)
        {
            if (_variables.ContainsKey(name))
            {
                _variables.Remove(name);
            }
            AddVariable(name, variable);
        }

        public void AddFunc(string name, Func<string[], object> func)
        {
            _funcs.Add(name, func);
        }

        public void ReplaceFunc(string name, Func<string[], object> func)
        {
            if (_funcs.ContainsKey(name))
            {
                _funcs.Remove(name);
            }
            AddFunc(name, func);
        }

        public string Render(string template, bool escapeXmlSpecialChars = false)
        {
            // Braces don't nest: "{a{b}" yields the expression "a{b".
            var regexp = new Regex(@"\{([^}]+)\}");
            var result = regexp.Replace(template, (m) =>
            {
                var value = GetExpressionStringValue(m.Groups[1].Value);
                // Both straight and curly double quotes become "ˮ" before escaping, so no &quot;
                // reaches the output.
                return escapeXmlSpecialChars
                    ? SecurityElement.Escape(value.Replace("\"", "ˮ").Replace("”", "ˮ"))
                    : value;
            });

            return result;
        }

        internal string GetVariableName(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return null;
            }

            // The name ends at the first "." or "[" after position 0: "order.Items[0]" gives
            // "order", "list[2].Name" gives "list". A leading separator leaves ix at 0 and returns
            // null.
            var ixDot = expression.IndexOf('.');
            var ixBrack = expression.IndexOf('[');
            var ix = 0;
            if (ixDot > 0)
            {
                ix = ixDot;
            }
            if (ixBrack > 0)
            {
                if (ixBrack < ix || ix == 0)
                {
                    ix = ixBrack;
                }
            }
            if (ixDot < 0 && ixBrack < 0)
            {
                ix = expression.Length;
            }
            if (ix < 1)
            {
                return null;
            }

            var result = expression.Substring(0, ix);
            return result;
        }

        public object GetExpressionValue(string expression)
        {
            var key = GetVariableName(expression);
            if (key == null || !_variables.ContainsKey(key))
            {
                return null;
            }

            object result = _variables[key];
            // A bare name returns its ToString text; a suffix goes through reflection with leading
            // dots trimmed, so "order.Total" passes "Total".
            if (key == expression && result != null)
            {
                return result.ToString();
            }
            result = OldReflectionHelper.GetSubPropertyValue(result, expression.Substring(key.Length).Trim('.'));
            return result;
        }

        internal string GetExpressionStringValue(string expression)
        {
            object result = null;
            if (expression.StartsWith("!"))
            {
                result = GetFuncValue(expression);
            }
            else
            {
                result = GetExpressionValue(expression);
            }

            // A null result formats as an empty string, so an unknown variable renders as nothing.
            return string.Format(CultureInfo.CurrentCulture, "{0}", result);
        }

        private object GetFuncValue(string expression)
        {
            var fullExpression = expression.TrimStart('!');
            // Arguments follow the name, comma-separated, each with single quotes trimmed:
            // "{!pad,'x',3}" calls pad with ["x","3"].
            var parameters = fullExpression.Split(',');
            if (parameters.Length == 0)
            {
                return "Error parsing expression '{0}'".FormatEx(expression);
            }

            var funcName = parameters[0];

            if (!_funcs.ContainsKey(funcName))
            {
                // A missing function renders this message rather than throwing.
                return "Func '{0}' not found".FormatEx(funcName);
            }

            var parameterList = parameters.ToList();
            parameterList.RemoveAt(0);

            return _funcs[funcName].Invoke(parameterList.Select(o => o.Trim('\'')).ToArray());
        }
    }
}
