/*
 * Gives every IDataAccessObject persistence and change-notification helpers backed by two static
 * weak references. When a unit of work is set, Create, Save and Remove record the object with it.
 * Otherwise they call Insert, Update or Delete directly on the shared SQLite connection. Property
 * changes are raised on the main thread through UIThreadDispatcher, with the property name taken
 * from a lambda such as () => Name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using EvdaFen.Threading;

namespace EvdaFen.Data
{
    public static class IDataAccessObjectExtensionMethods
    {
        private const string WrongExpressionMessage = "Wrong expression\nshould be called with expression like\n" +
                                                      "() => PropertyName";
        private const string WrongUnaryExpressionMessage = "Wrong unary expression\nshould be called with expression like\n" +
                                                           "() => PropertyName";

        private static bool WarnedUnitOfWork = false;
        /// <summary>
        /// Held only weakly, so it reads as null once the last strong reference elsewhere is gone,
        /// and the helpers then fall back to the connection.
        /// </summary>
        public static IUnitOfWork UnitOfWork
        {
            get {
                IUnitOfWork unitOfWork = _UnitOfWork.Target as IUnitOfWork;
                return unitOfWork;
            }
            set { _UnitOfWork.Target = (object)value; }
        }

        public static void Create(this IDataAccessObject dao) 
        {
            var unitOfWork = UnitOfWork;
            if (unitOfWork != null) {
                // Create commits at once, while Save and Remove only mark the object and leave
                // committing to whoever holds the unit of work.
                unitOfWork.MarkNew(dao);
                unitOfWork.Commit();
            } else {
                // direct sqlite-net insert
                dao.Insert();
            }
        }

        public static void Save(this IDataAccessObject dao)
        {
            var unitOfWork = UnitOfWork;
            if (unitOfWork != null) {
                unitOfWork.MarkDirty(dao);
            } else {
                // direct sqlite-net update
                dao.Update();
            }
        }

        public static void Remove(this IDataAccessObject dao)
        {
            var unitOfWork = UnitOfWork;
            if (unitOfWork != null) {
                unitOfWork.MarkDeleted(dao);
            } else {
                // direct sqlite-net delete
                dao.Delete();
            }
        }

        private static WeakReference _UnitOfWork = new WeakReference(null);
        private static WeakReference _Connection = new WeakReference(null);

        // The typed forms that callers write as dao.Save<UserSlot>(); they do the same as the untyped
        // ones, and Create gives the object back.
        public static T Create<T>(this T dao) where T : IDataAccessObject { Create((IDataAccessObject)dao); return dao; }
        /// <summary>
        /// The cast is needed because, with an argument of type T, the generic overload is the
        /// better match and would call itself. With an IDataAccessObject argument, the non-generic
        /// overload wins.
        /// </summary>
        public static void Save<T>(this T dao) where T : IDataAccessObject { Save((IDataAccessObject)dao); }
        public static void Remove<T>(this T dao) where T : IDataAccessObject { Remove((IDataAccessObject)dao); }
        public static bool Update<T>(this T dao) where T : IDataAccessObject { return Update((IDataAccessObject)dao); }

        /// <summary>
        /// Also weakly held. If the connection is collected or never set, Insert, Update and Delete
        /// return false without touching the database.
        /// </summary>
        public static SQLite.ISQLiteConnection Connection
        {
            get { return _Connection.Target as SQLite.ISQLiteConnection; }
            set { _Connection.Target = value; }
        }

        public static bool Insert(this IDataAccessObject dao)
        {
            var connection = Connection;
            // True only when a connection exists and at least one row was affected.
            return connection != null && connection.Insert(dao) > 0;
        }

        public static bool Update(this IDataAccessObject dao)
        {
            var connection = Connection;
            return connection != null && connection.Update(dao) > 0;
        }

        public static bool Delete(this IDataAccessObject dao)
        {
            var connection = Connection;
            return connection != null && connection.Delete(dao) > 0;
        }

        public static void RaisePropertyChanged<T>(this IDataAccessObject dao, Expression<Func<T>> property, System.ComponentModel.PropertyChangedEventHandler propertyChanged)
        {
            string propertyName = dao.GetPropertyNameFromExpression(property);
            dao.RaisePropertyChanged(propertyName, propertyChanged);
        }

        /// <summary>
        /// The event args are built on the calling thread. The handler passed in is captured now
        /// and invoked on the main thread with the object as sender.
        /// </summary>
        public static void RaisePropertyChanged(this IDataAccessObject dao, string propertyName, System.ComponentModel.PropertyChangedEventHandler propertyChanged)
        {
            var changedArgs = new System.ComponentModel.PropertyChangedEventArgs(propertyName);

            Action dispatch = () => {
                var handler = propertyChanged;
                if (handler != null)
                    handler(dao, changedArgs);
            };
            dao.InvokeOnMainThread(dispatch);
        }

        public static void InvokeOnMainThread(this IDataAccessObject dao, Action action)
        {
            UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(action);
        }

        /// <summary>
        /// get property name from expression
        /// </summary>
        public static string GetPropertyNameFromExpression<T>(this IDataAccessObject target, Expression<Func<T>> expression)
        {
            // Accepts only a lambda reading an instance property declared on the target's type or
            // one of its bases. A field, a static property or an unrelated type throws
            // ArgumentException, and a null target skips the type check.
            if (expression == null)
                throw new ArgumentNullException("expression");

            var memberExpression = FindMemberExpression(expression);
            if (memberExpression == null)
                throw new ArgumentException(WrongExpressionMessage, "expression");

            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException(WrongExpressionMessage, "expression");

            if (property.DeclaringType == null)
                throw new ArgumentException(WrongExpressionMessage, "expression");

            if (target != null 
                && !property.DeclaringType.IsAssignableFrom(target.GetType()))
                throw new ArgumentException(WrongExpressionMessage, "expression");

            if (property.GetGetMethod(true).IsStatic)
                throw new ArgumentException(WrongExpressionMessage, "expression");

            return property.Name;
        }

        /// <summary>
        /// find MemberExpression in expression;
        /// there may be UnaryExpression/Convert
        /// </summary>
        private static MemberExpression FindMemberExpression<T>(Expression<Func<T>> expression)
        {
            // A Convert node appears when the property value is boxed or cast to T, for example ()
            // => Count with T as object. Its operand must be the member access itself.
            if (expression.Body is UnaryExpression)
            {
                var unary = (UnaryExpression)expression.Body;

                var member = unary.Operand as MemberExpression;
                if (member == null)
                    throw new ArgumentException(WrongUnaryExpressionMessage, "expression");

                return member;
            }

            // Any other body, such as a method call or a constant, gives null, and the caller then
            // throws.
            return expression.Body as MemberExpression;
        }
    }
}
