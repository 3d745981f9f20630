using System.Waf.Applications.Services;

namespace Common.Services
{
  /// <summary>
  /// Shows nothing. Both question methods answer Yes, so confirmation paths always go ahead.
  /// </summary>
  public class MockMessageService : IMessageService
  {
    public void ShowError(object owner, string message)
    {
      // just do nothing for the tests
    }

    public void ShowMessage(object owner, string message)
    {
      // just do nothing for the tests
    }

    public bool? ShowQuestion(object owner, string message)
    {
      // Always return OK dialog results
      return true;
    }

    public void ShowWarning(object owner, string message)
    {
      // just do nothing for the tests
    }

    public bool ShowYesNoQuestion(object owner, string message)
    {
      // Always return OK dialog results
      return true;
    }
  }
}
