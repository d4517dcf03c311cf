// Stand-in for System.Activities, the Windows Workflow Foundation 4 runtime, which Mono lacks (an engine, not rebuilt):
// a plain runtime that runs an activity tree in order, on one thread, with only the members that the project calls.
using System.Activities.Tracking;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Activities
{
    /// <summary>
    /// A step of a workflow; runs the activity that its Implementation builds.
    /// </summary>
    public abstract class Activity
    {
        public string DisplayName { get; set; }

        protected Func<Activity> Implementation { get; set; }

        internal virtual void Run(CodeActivityContext context)
        {
            Implementation().Run(context);
        }
    }

    /// <summary>
    /// An activity whose work is its own code.
    /// </summary>
    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal override void Run(CodeActivityContext context)
        {
            Execute(context);
        }
    }

    /// <summary>
    /// The environment of a run: the values of its variables and the host's extensions.
    /// </summary>
    public class ActivityContext
    {
        private readonly Dictionary<object, object> _values = new Dictionary<object, object>();
        internal readonly IList<object> _extensions;

        internal ActivityContext(IList<object> extensions)
        {
            _extensions = extensions;
        }

        public T GetExtension<T>() where T : class
        {
            return _extensions.OfType<T>().FirstOrDefault();
        }

        internal T GetValue<T>(object location)
        {
            object value;
            return _values.TryGetValue(location, out value) ? (T)value : default(T);
        }

        internal void SetValue(object location, object value)
        {
            _values[location] = value;
        }
    }

    public sealed class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext(IList<object> extensions) : base(extensions)
        {
        }

        /// <summary>
        /// Hands the record to each tracking participant among the extensions.
        /// </summary>
        public void Track(object record)
        {
            foreach (TrackingParticipant participant in _extensions.OfType<TrackingParticipant>())
            {
                participant.Track(record);
            }
        }
    }

    public abstract class Variable
    {
    }

    public class Variable<T> : Variable
    {
        public T Get(ActivityContext context)
        {
            return context.GetValue<T>(this);
        }

        public void Set(ActivityContext context, T value)
        {
            context.SetValue(this, value);
        }
    }

    /// <summary>
    /// The argument that an ActivityAction hands to its handler; it holds its value as a variable does.
    /// </summary>
    public sealed class DelegateInArgument<T> : Variable<T>
    {
    }

    public sealed class ActivityAction<T>
    {
        public DelegateInArgument<T> Argument { get; set; }
        public Activity Handler { get; set; }

        internal void Invoke(CodeActivityContext context, T value)
        {
            Argument.Set(context, value);
            Handler.Run(context);
        }
    }

    /// <summary>
    /// An input of an activity: a value, or an expression over the context evaluated when it is read.
    /// </summary>
    public class InArgument<T>
    {
        private readonly Func<ActivityContext, T> _expression;

        public InArgument(Func<ActivityContext, T> expression)
        {
            _expression = expression;
        }

        public InArgument(T value) : this(context => value)
        {
        }

        public static implicit operator InArgument<T>(T value)
        {
            return new InArgument<T>(value);
        }

        public static implicit operator InArgument<T>(Variable<T> variable)
        {
            return new InArgument<T>(variable.Get);
        }

        public T Get(ActivityContext context)
        {
            return _expression(context);
        }
    }

    /// <summary>
    /// An output of an activity, written into a variable.
    /// </summary>
    public class OutArgument<T>
    {
        private readonly Variable<T> _variable;

        public OutArgument(Variable<T> variable)
        {
            _variable = variable;
        }

        public static implicit operator OutArgument<T>(Variable<T> variable)
        {
            return new OutArgument<T>(variable);
        }

        public void Set(ActivityContext context, T value)
        {
            _variable.Set(context, value);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }

    /// <summary>
    /// Runs a workflow to its end on the calling thread, with the host's extensions.
    /// </summary>
    public sealed class WorkflowInvoker
    {
        private readonly Activity _workflow;

        public WorkflowInvoker(Activity workflow)
        {
            _workflow = workflow;
        }

        public IList<object> Extensions { get; } = new List<object>();

        public void Invoke()
        {
            // Returns nothing here. The real WorkflowInvoker.Invoke returns the workflow's output
            // arguments as a dictionary.
            _workflow.Run(new CodeActivityContext(Extensions));
        }
    }
}

namespace System.Activities.Statements
{
    public sealed class Sequence : Activity
    {
        public Collection<Variable> Variables { get; } = new Collection<Variable>();
        public Collection<Activity> Activities { get; } = new Collection<Activity>();

        internal override void Run(CodeActivityContext context)
        {
            // Variables are neither declared nor scoped here: every value lives in one dictionary
            // for the whole run, unlike Workflow Foundation, which scopes each variable to its
            // activity.
            foreach (Activity activity in Activities)
            {
                activity.Run(context);
            }
        }
    }

    public sealed class Assign<T> : Activity
    {
        public OutArgument<T> To { get; set; }
        public InArgument<T> Value { get; set; }

        internal override void Run(CodeActivityContext context)
        {
            To.Set(context, Value.Get(context));
        }
    }

    public sealed class If : Activity
    {
        public InArgument<bool> Condition { get; set; }
        public Activity Then { get; set; }
        public Activity Else { get; set; }

        internal override void Run(CodeActivityContext context)
        {
            Activity branch = Condition.Get(context) ? Then : Else;
            if (branch != null)
            {
                branch.Run(context);
            }
        }
    }
}

namespace System.Activities.Tracking
{
    /// <summary>
    /// Receives what the activities track; the host adds it to the workflow's extensions.
    /// </summary>
    public abstract class TrackingParticipant
    {
        protected internal abstract void Track(object record);
    }
}
