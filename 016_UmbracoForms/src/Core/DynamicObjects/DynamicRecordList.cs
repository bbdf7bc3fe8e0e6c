/*
 * Wraps a sequence of DynamicRecord objects so that dynamic code can call members on it. Each
 * constructor takes ownership by setting every record's ownerList to the new list. TryInvokeMember
 * resolves a call in three steps: as a property of the underlying collection, then as a method on
 * it, then as an extension method found by ExecuteExtensionMethod. Any IEnumerable<DynamicRecord>
 * result is wrapped in a fresh list, so chained calls stay dynamic, and enumeration passes
 * straight through to Items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Umbraco.Forms.Core.Data;

namespace Umbraco.Forms.Core.DynamicObjects
{
    public class DynamicRecordList : DynamicObject, IEnumerable
    {
        public IEnumerable<DynamicRecord> Items { get; set; }

        public DynamicRecordList()
        {
            this.Items = new List<DynamicRecord>();
        }

        public DynamicRecordList(IEnumerable<DynamicRecord> items)
        {
            var x = items.ToList();
            // ToList materialises the input so that the ownerList assignment and later enumeration
            // see the same record objects; a record passed into a second list is reassigned to
            // that list.
            x.ForEach(node => node.ownerList = this);

            this.Items = x;
        }

        public DynamicRecordList(IEnumerable<Record> items)
        {
            var x = items.Select(record => new DynamicRecord(record)).ToList();
            x.ForEach(node => node.ownerList = this);

            this.Items = x;
        }

        /// <summary>
        /// Returns true with a result on every path except when an unexpected exception type is
        /// raised; returning false tells the runtime binder that the member could not be resolved.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var name = binder.Name;
            try
            {
                // The first pass treats the name as a property of the concrete collection type,
                // for example Count on the List<DynamicRecord> that the constructors create.
                result = this.Items.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Items, args);
                return true;
            }
            catch (MissingMethodException)
            {
                try
                {
                    // The second pass treats the name as a method, including static and non-public
                    // ones, and passes the dynamic call's args unchanged.
                    result = this.Items.GetType().InvokeMember(binder.Name, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Instance, null, Items, args);
                    return true;
                }
                catch (MissingMethodException)
                {
                    try
                    {
                        result = ExecuteExtensionMethod(args, name, false);
                        return true;
                    }
                    catch (TargetInvocationException)
                    {
                        // An exception thrown inside the extension method itself yields an empty
                        // DynamicRecord rather than a failed binding.
                        result = new DynamicRecord();
                        return true;
                    }
                    catch
                    {
                        result = null;
                        return false;
                    }
                }
            }
            catch
            {
                result = null;
                return false;
            }
        }

        private object ExecuteExtensionMethod(object[] args, string name, bool argsContainsThis)
        {
            object returnValue = null;

            // Extensions on IEnumerable<DynamicRecord> are preferred; those declared on
            // DynamicRecordList are searched only when none matches.
            MethodInfo method = ExtensionMethodFinderHelper.FindExtensionMethod(typeof(IEnumerable<DynamicRecord>), args, name, false);
            if (method == null)
            {
                method = ExtensionMethodFinderHelper.FindExtensionMethod(typeof(DynamicRecordList), args, name, false);
            }

            if (method != null)
            {
                var paramInfos = method.GetParameters();

                // The first parameter decides which object is prepended to args as the
                // this-argument: the wrapper itself or its Items sequence.
                if (paramInfos.First().ParameterType == typeof(DynamicRecordList))
                {
                    IEnumerable<object> argsToPass = new DynamicRecordList[] { this }.Concat(args);
                    returnValue = method.Invoke(null, argsToPass.ToArray());
                }
                else
                {
                    IEnumerable<object> argsToPass = new IEnumerable<DynamicRecord>[] { this.Items }.Concat(args);
                    returnValue = method.Invoke(null, argsToPass.ToArray());
                }
            }
            else
            {
                throw new MissingMethodException();
            }

            // Sequence results, such as those from a filtering extension, are wrapped again, which
            // also moves those records' ownerList to the new list.
            if (returnValue != null && returnValue is IEnumerable<DynamicRecord>)
            {
                returnValue = new DynamicRecordList(((IEnumerable<DynamicRecord>)returnValue));
            }

            return returnValue;
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
