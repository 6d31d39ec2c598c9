// Stands in for Inv.Typeswitch<TContext, TBase> of the Inv framework: dispatches an object to the handler method for its runtime type.
using System.Linq.Expressions;
using System.Reflection;

namespace Inv
{
    public sealed class Typeswitch<TContext, TBase>
    {
        public Typeswitch()
        {
            this.HandlerDictionary = new Dictionary<Type, Action<TContext, TBase>>();
        }

        // Binds every instance method of Target shaped void (TContext, X) with X a type derived from TBase.
        public void Compile(object Target)
        {
            var TargetConstant = Expression.Constant(Target);
            foreach (var Method in Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var ParameterArray = Method.GetParameters();
                if (Method.ReturnType != typeof(void) || ParameterArray.Length != 2 || ParameterArray[0].ParameterType != typeof(TContext))
                    continue;

                var CaseType = ParameterArray[1].ParameterType;
                if (CaseType == typeof(TBase) || !typeof(TBase).IsAssignableFrom(CaseType))
                    continue;

                var Context = Expression.Parameter(typeof(TContext));
                var Value = Expression.Parameter(typeof(TBase));
                var Call = Expression.Call(TargetConstant, Method, Context, Expression.Convert(Value, CaseType));
                HandlerDictionary.Add(CaseType, Expression.Lambda<Action<TContext, TBase>>(Call, Context, Value).Compile());
            }
        }
        public void Execute(TContext Context, TBase Value)
        {
            for (var Type = Value.GetType(); Type != null; Type = Type.BaseType)
            {
                if (HandlerDictionary.TryGetValue(Type, out var Handler))
                {
                    Handler(Context, Value);
                    return;
                }
            }

            throw new InvalidOperationException("Typeswitch has no case for " + Value.GetType().Name + ".");
        }

        private readonly Dictionary<Type, Action<TContext, TBase>> HandlerDictionary;
    }
}
