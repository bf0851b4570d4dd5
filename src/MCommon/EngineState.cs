/*
 * Names the two states an engine can be in: START and END.
 */
namespace MCommon
{
    public enum EngineState { START, END }
}
