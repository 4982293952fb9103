/*
 * Single-member enum whose only value, ProcessMessage, is 1.
 */
namespace EDefter.Enums
{
    public enum ExampleEnum
    {
        ProcessMessage = 1
    }
}
