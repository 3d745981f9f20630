/*
 * Lists the tools and a view contract that starts one, with an optional data context, or exits
 * tool mode; both return bool.
 */
namespace Common.Tools
{
    public enum Tools
    {
        ManualContourTool, CropTool, TransformContourTool, MagicWandTool, DesaturateTool, RemoveContourTool, DuplicateContourTool, BezierContourTool, RoundTool, MarquiseTool, OvalTool, PearTool,
        LiveViewTool, CustomWBTool
    }

    public interface IToolView
    {
        bool                    StartTool(Tools tool, object dataContext = null);
        bool                    ExitToolsMode();
    }
}
