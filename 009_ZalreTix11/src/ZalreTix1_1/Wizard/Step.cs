/*
 * Pairs a step name with an arbitrary context object, both set once at construction and only
 * readable afterwards.
 */
namespace ZalreTix1_1.Wizard
{
    public class Step
    {
        private readonly string name;
        private readonly object context;

        /// <summary>
        /// Neither argument is checked, so null values are stored and returned as given.
        /// </summary>
        public Step(string name, object ctxt)
        {
            this.name = name;
            this.context = ctxt;
        }

        public string Name
        {
            get { return name; }
        }

        public object Context
        {
            get { return context; }
        }
    }
}
