/*
 * Prints a fixed greeting that identifies this test through ITest.
 */
using System;
using MergerInterface;

namespace OoImp30
{
    public class Test03: ITest
    {
        #region ITest Members

        public void SayHello()
        {
            Console.WriteLine("Test 03");
        }

        #endregion
    }
}
