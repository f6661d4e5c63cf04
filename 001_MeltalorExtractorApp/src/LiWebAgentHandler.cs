/*
 * Forwards agent events to a JavaScript page. Each method builds a call to a liAgent.handler
 * function as a text string and runs it through LiApp.current.provider.runJavaScript. String
 * arguments are passed through toJsLiteral, which makes each one a double-quoted JS literal or
 * null. Booleans are written as true or false, and the timeout integer is inserted unquoted.
 * writeLog filters some messages out by their text before sending.
 */
using System;
using System.Linq;
using Meltalor.Core;

namespace Meltalor.Extractor.App
{
    class LiWebAgentHandler:ILiAgentHandler
    {
        #region helpers

        /// <summary>
        /// Produces text that can sit directly inside the generated call. For example, a"b followed
        /// by a newline becomes "a'b\n": the quote is swapped for an apostrophe rather than
        /// escaped.
        /// </summary>
        private string toJsLiteral(string value)
        {
            if (value != null)
            {
                // Backslashes must be doubled before the newline and carriage-return replacements,
                // or the backslashes those steps add would be doubled too.
                value = value.Replace("\\", "\\\\");
                value = value.Replace("\n", "\\n");
                value = value.Replace("\r", "\\r");
                value = value.Replace("\"", "'");  

                value = String.Format("\"{0}\"", value);
                return (value);
            }

            return ("null");
        }

        private string toJsLiteral(bool value)
        {
            // bool.ToString gives True or False, so lowercasing yields the JavaScript keywords.
            return value.ToString().ToLower();
        }

        #endregion helpers

        #region ILiAgentHandler

        public void clearLog()
        {
            LiApp.current.provider.runJavaScript("liAgent.handler.clearLog();");
        }

        public void on_propertyChanged(string propertyName)
        {
            LiApp.current.provider.runJavaScript(
                String.Format(
                    "liAgent.handler.on_propertyChanged({0});",
                    this.toJsLiteral(propertyName)));
        }

        public void showAlert(
            LiAlertType type,
            string  messageId,
            string  messageText,
            string buttonId1,
            string buttonText1,
            string buttonId2,
            string buttonText2,
            bool isRTL,
            int timeout)
        {
            // The alert type travels as its enum name in a quoted string. The timeout is formatted
            // as a bare number.
            LiApp.current.provider.runJavaScript(
                String.Format(
                    "liAgent.handler.showAlert({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8});",
                    this.toJsLiteral(type.ToString()), this.toJsLiteral(messageId), this.toJsLiteral(messageText),
                    this.toJsLiteral(buttonId1), this.toJsLiteral(buttonText1), this.toJsLiteral(buttonId2), this.toJsLiteral(buttonText2),
                    this.toJsLiteral(isRTL), timeout));
        }

        public void writeLog(LiLogType logType, bool newLine, string value)
        {
            // Messages containing any of these substrings are dropped silently and never reach the
            // page.
            if (
                value.Contains("InfoPacket...") ||
                value.Contains("Invalid Counter!") ||
                value.Contains("Packet Restored!")
                )
            {
                return;
            }

            LiApp.current.provider.runJavaScript(
                String.Format(
                    "liAgent.handler.writeLog({0}, {1}, {2});",
                    this.toJsLiteral(logType.ToString()), this.toJsLiteral(newLine), this.toJsLiteral(value)));
        }

        public void clearAlerts()
        {
            LiApp.current.provider.runJavaScript("liAgent.handler.clearAlerts();");
        }

        public void goBack()
        {
            LiApp.current.provider.runJavaScript("liAgent.handler.goBack();");
        }

        #endregion ILiAgentHandler
    }
}
