/*
 * Logging contract with six severity levels, from Diag to Fatal. Each level offers three
 * overloads: an exception alone, a message alone, or a message with its exception. The level names
 * mirror ELogLevel, but nothing here maps one to the other.
 */
using System;

namespace Connect.Tools.Logging
{
    public interface ILog
    {
        void Diag(Exception ex);
        void Diag(string text);
        void Diag(string text, Exception ex);
        void Debug(Exception ex);
        void Debug(string text);
        void Debug(string text, Exception ex);
        void Info(Exception ex);
        void Info(string text);
        void Info(string text, Exception ex);
        void Error(Exception ex);
        void Error(string text);
        void Error(string text, Exception ex);
        void Warn(Exception ex);
        void Warn(string text);
        void Warn(string text, Exception ex);
        void Fatal(Exception ex);
        void Fatal(string text);
        void Fatal(string text, Exception ex);
    }
}
