using ZalreTix.Client.PM;

namespace ZalreTix.Client.Test
{
    /// <summary>
    /// unit test and function test callback delegate 
    /// </summary>
    /// <param name="root">the root object</param>
    public delegate void TestDelegate(PMZalreTix root);
}
