/*
 * Defines the WCF contract for crash reporting, with message bodies in XmlSerializer format.
 * SubmitCrashReport takes a CrashData, and SendReportToJira stays available for older clients;
 * both return a JiraResult.
 */
using System;
using System.ServiceModel;

namespace CrashReport.CrashService
{
    [ServiceContract]
    [XmlSerializerFormat]
    public interface ICrashService
  {
      [OperationContract]
      JiraResult SubmitCrashReport(CrashData crashData);

      [OperationContract]
      [Obsolete("This function is deprecated (remains for backward compatibility)")]
      JiraResult SendReportToJira(JiraRequest request);
  }
}
