/*
 * Delegate that turns a value of any type into a string for method editing.
 */
namespace Common.MethodUC
{
    public delegate string ValueHandler(object value);
}
