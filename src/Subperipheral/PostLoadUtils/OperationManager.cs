using System;
using System.Collections.Generic;
using System.Linq;

namespace JSONLoader3.Subperipheral.PostLoadUtils
{
    /// <summary>
    /// What a queued operation does with its arguments.
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// Invokes the argument of the operation's type, a delegate that takes nothing.
        /// </summary>
        PluginExecution
    }

    /// <summary>
    /// An operation queued for the plug-in's post-load step. Lower priorities run first; one with a
    /// condition waits until the condition holds.
    /// </summary>
    public class CallOperation
    {
        public readonly Operator Operator;
        public readonly Type Type;
        public readonly List<object> Arguments;
        public readonly int Priority;
        public readonly Func<bool> Condition;

        public CallOperation(Operator op, Type type, List<object> arguments, int priority, Func<bool> condition = null)
        {
            Operator = op;
            Type = type;
            Arguments = arguments;
            Priority = priority;
            Condition = condition;
        }

        internal void Execute()
        {
            switch (Operator)
            {
                case Operator.PluginExecution:
                    ((Delegate)Arguments.First(Type.IsInstanceOfType)).DynamicInvoke();
                    break;
            }
        }
    }

    /// <summary>
    /// The queued operations: those that run in priority order, and those that wait for their
    /// condition and so return to the queue until it holds.
    /// </summary>
    public static class OperationStorage
    {
        public static readonly List<CallOperation> allAPICallsPublic = new List<CallOperation>();
        public static readonly List<CallOperation> allReturningCallsPublic = new List<CallOperation>();
    }

    public static class OperationManager
    {
        public static void QueueOperation(CallOperation operation)
        {
            (operation.Condition == null
                ? OperationStorage.allAPICallsPublic
                : OperationStorage.allReturningCallsPublic).Add(operation);
        }

        /// <summary>
        /// Runs the queued operations, lowest priority first and in queue order among equals, each
        /// as soon as its condition holds; operations queued meanwhile join in. What still waits
        /// when nothing can run is logged and dropped, so both lists end empty.
        /// </summary>
        public static void ExecuteOperations()
        {
            while (true)
            {
                var next = OperationStorage.allAPICallsPublic
                                           .Concat(OperationStorage.allReturningCallsPublic.Where(x => x.Condition()))
                                           .OrderBy(x => x.Priority)
                                           .FirstOrDefault();

                if (next == null)
                    break;

                OperationStorage.allAPICallsPublic.Remove(next);
                OperationStorage.allReturningCallsPublic.Remove(next);
                next.Execute();
            }

            foreach (var operation in OperationStorage.allReturningCallsPublic)
                JSONLoader3.FormatLogger("Warning", "OperationManager", $"Dropped operation at priority {operation.Priority}: its condition never held.");

            OperationStorage.allReturningCallsPublic.Clear();
        }
    }
}
