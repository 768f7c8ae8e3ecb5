namespace ZalreTix.Server.State
{
    /// <summary>
    /// A named value a transition carries to the next state (the profile password, the exception
    /// of an abort, ...).
    /// </summary>
    public class TransitionParameter
    {
        public TransitionParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
