namespace DebugTools
{
    //Forward all Mask-Requests via reflection
    public interface IDebugDumpMask
    {
        /// <summary>
        /// The member is looked up by its name as a string, so renaming a member breaks its mask
        /// lookup without a compile error.
        /// </summary>
        bool GetMask(string MemberName);
    }
}
