/*
 * Declares a single-method interface whose implementers provide SayHello.
 */
namespace MergerInterface {
    public interface ITest {
		void SayHello();
   }
}
