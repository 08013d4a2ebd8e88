/*
 * Writes a finished NUnit TestResult once for each configured formatter, as XML or as a plain-text
 * summary. Each output goes either to a file named after the result or, as one text message, to
 * the build log. FormatResult routes each formatter to FormatXml or FormatPlain. The plain path
 * builds a summary and then walks the result tree recursively to list errors, failures and tests
 * that did not run. Numbering in those lists comes from the instance field reportIndex. That field
 * is reset at the start of each list, so one Formatter instance must not be used for two results
 * at the same time.
 */
using System;
using System.IO;
using System.Text;
using JetBrains.BuildServer.CommonLoggers.Messages;
using JetBrains.Container;
using JetBrains.TeamCity.NUnitCommon.NUnit;
using JetBrains.TeamCity.Utils;
using log4net;
using NUnit.Core;
using NUnit.Util;

namespace JetBrains.TeamCity.NUnitLauncher
{
  [ComponentImplementation]
  public class Formatter : IFormatter
  {
    /// <summary>
    /// Appended to the result name to build output file names, for example "Suite" plus "-results"
    /// plus the formatter extension.
    /// </summary>
    private const string POSTFIX = "-results";

    private static readonly ILog LOG = log4net.LogManager.GetLogger(typeof (Formatter));
    private readonly ITextMessage myTextMessage;
    /// <summary>
    /// Running item number for the current errors or not-run list. WriteSingleResult pre-increments
    /// it, so the first entry is numbered 1.
    /// </summary>
    private int reportIndex = 0;

    public Formatter(ITextMessage textMessage)
    {
      myTextMessage = textMessage;
    }

    public void FormatResult(NUnitTestArguments testElement, TestResult result, NUnitFormatter[] formatters)
    {
      LOG.Info("Formatter started formatting output");
      try
      {
        if (formatters != null)
        {
          // Formatters of any type other than XML or PLAIN are skipped without a message.
          foreach (NUnitFormatter formatter in formatters)
          {
            if (formatter.Type == FormatterType.XML)
            {
              FormatXml(result, formatter);
            }
            else if (formatter.Type == FormatterType.PLAIN)
            {
              FormatPlain(result, formatter, testElement);
            }
          }
        }
      }
      catch (Exception e)
      {
        LOG.Error(e);
        // Any failure, including an I/O error while creating the output directory or file, is
        // logged and then rethrown wrapped in a BuildException, so the remaining formatters are
        // not run.
        throw new BuildException("Test results could not be formatted.", e);
      }
    }

    private void FormatPlain(TestResult result, NUnitFormatter formatter, NUnitTestArguments testElement)
    {
      if (formatter.UseFile)
      {
        String filename = GetOutputFile(formatter, result);
        LOG.DebugFormat("Format plain to {0}", filename);
        using (TextWriter w = new StreamWriter(filename))
        {
          CreateSummaryDocument(result, w, testElement);
        }
      }
      else
      {
        // Without a file, the whole summary is buffered in memory and sent to the log as a single
        // message.
        TextWriter w = new StringWriter();
        CreateSummaryDocument(result, w, testElement);
        LOG.Debug("Format plain to message");
        myTextMessage.Message(DateTime.Now, w.ToString(), Status.NORMAL);
      }
    }

    private static string GetOutputFile(NUnitFormatter formatter, TestResult result)
    {
      // With Name "Suite" and Extension ".xml" this gives "Suite-results.xml". Without an output
      // directory that name is relative to the current directory. If result.Name holds a path, the
      // directory part is kept.
      String filename = result.Name + POSTFIX + formatter.Extension;
      if (formatter.OutputDirectory != null)
      {
        if (!Directory.Exists(formatter.OutputDirectory))
          Directory.CreateDirectory(formatter.OutputDirectory);
        // With an output directory, Path.GetFileName strips any directory part of the result name.
        // The file is then placed under the absolute form of the directory, which is created first
        // if it is missing.
        filename = Path.Combine(Path.GetFullPath(formatter.OutputDirectory), Path.GetFileName(filename));
      }
      return filename;
    }

	  private void FormatXml(TestResult result, NUnitFormatter formatter)
    {
      if (formatter.UseFile)
      {
        String filename = GetOutputFile(formatter, result);
        LOG.DebugFormat("Format xml to {0}", filename);
        using (TextWriter w = File.CreateText(filename))
        {
          XmlResultWriter wr = new XmlResultWriter(w);
          wr.SaveTestResult(result);
        }
      }
      else
      {
        LOG.DebugFormat("Format xml to message");
        TextWriter w = new StringWriter();
        XmlResultWriter wr = new XmlResultWriter(w);
        wr.SaveTestResult(result);

        using (TextReader r = new StringReader(w.ToString()))
        {
          // Drops the first line the XML writer produced; every later line is kept.
          r.ReadLine();
          StringBuilder xml = new StringBuilder();
          while (r.Peek() > -1)
            xml.Append(r.ReadLine().Trim()).Append(Environment.NewLine);
          myTextMessage.Message(DateTime.Now, xml.ToString(), Status.NORMAL);
        }
      }
    }

    #region Plain formatter part
    private void CreateSummaryDocument(TestResult result, TextWriter writer, NUnitTestArguments test)
    {
      ResultSummarizer summary = new ResultSummarizer(result);
      
      WriteSummaryReport(writer, summary);
      // The errors section appears only when there is at least one error or failure, and the
      // not-run section only when some test did not run. A fully passing result yields just the
      // two summary lines and a blank line.
      if (summary.Errors + summary.Failures > 0)
        WriteErrorsAndFailuresReport(writer, result);
      if (summary.TestsNotRun > 0)
        WriteNotRunReport(writer, result);
    }


    private static void WriteSummaryReport(TextWriter w, ResultSummarizer summary)
    {
      w.WriteLine("Tests run: {0}, Errors: {1}, Failures: {2}, Inconclusive: {3} Time: {4} seconds",
        summary.TestsRun, summary.Errors, summary.Failures, summary.Inconclusive, summary.Time);
      w.WriteLine("  Not run: {0}, Invalid: {1}, Ignored: {2}, Skipped: {3}",
        summary.TestsNotRun, summary.NotRunnable, summary.Ignored, summary.Skipped);
      w.WriteLine();
    }

    private void WriteErrorsAndFailuresReport(TextWriter w, TestResult result)
    {
      // Reset so that this list is numbered from 1, independent of any earlier list.
      reportIndex = 0;
      w.WriteLine("Errors and Failures:");
      WriteErrorsAndFailures(w, result);
      w.WriteLine();
    }

    private void WriteErrorsAndFailures(TextWriter w, TestResult result)
    {
      // Only executed results are examined. A suite that failed in its SetUp is reported itself
      // before its children are visited, because its children may carry no failure of their own.
      // Leaf results are reported only when they failed or errored.
      if ( result.Executed )
      if ( result.HasResults )
      {
        if (result.IsFailure || result.IsError)
          if (result.FailureSite == FailureSite.SetUp)
            WriteSingleResult(w, result);
        foreach ( TestResult r in result.Results )
          WriteErrorsAndFailures(w, r);
      }
      else if ( result.IsFailure || result.IsError )
        WriteSingleResult(w, result);
    }

    private void WriteNotRunReport(TextWriter w, TestResult result)
    {
      reportIndex = 0;
      w.WriteLine("Tests Not Run:");
      WriteNotRunResults(w, result);
      w.WriteLine();
    }

    private void WriteNotRunResults(TextWriter w, TestResult result)
    {
      // Suites are never reported themselves; the tree is descended to its leaves, and only leaves
      // that were not executed are listed.
      if ( result.HasResults )
      {
        foreach( TestResult r in result.Results )
          WriteNotRunResults(w, r);
      }
      else if ( !result.Executed )
        WriteSingleResult(w, result);
    }

    private void WriteSingleResult( TextWriter w, TestResult result )
    {
      // Failures and errors show the failure site before the state, for example "SetUp Failure".
      // Other results show only the result state.
      String status = result.IsFailure || result.IsError
        ? string.Format("{0} {1}", result.FailureSite, result.ResultState) 
        : result.ResultState.ToString();

      w.WriteLine( "{0}) {1} : {2}", ++reportIndex, status, result.FullName );
      
      if ( result.Message != null && result.Message != String.Empty )
        w.WriteLine("   {0}", result.Message);

      if ( result.StackTrace != null && result.StackTrace != String.Empty )
        w.WriteLine( result.IsFailure ? StackTraceFilter.Filter( result.StackTrace ) : result.StackTrace + Environment.NewLine );
    }
    #endregion
  }
}
