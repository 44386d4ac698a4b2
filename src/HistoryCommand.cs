/*
 * Empty subclasses that re-expose the inherited back, front and up commands here.
 */
namespace ServerAlarmLinkageAddin
{
    public class BackCommand:TORTAVIA.NetView.AddIn.BackCommand
    {

    }

    public class FrontCommand:TORTAVIA.NetView.AddIn.FrontCommand
    {

    }

    public class UpCommand : TORTAVIA.NetView.AddIn.UpCommand
    {

    }
}
