/*
 * Wraps a sequence of DynamicRecord objects so dynamic view code can filter, sort and call members
 * on it. Each constructor that takes items points every record's ownerList back at the new list.
 * TryInvokeMember handles Where and OrderBy through dynamic LINQ string expressions and returns a
 * new wrapped list. Any other name is tried as a property of Items, then as a method on Items,
 * then as an extension method. Results that are record sequences are wrapped again, so chained
 * calls stay dynamic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic;
using System.Reflection;
using umbraco.MacroEngines;

namespace Umbraco.Forms.Mvc.DynamicObjects
{
    public class DynamicRecordList : DynamicObject, IEnumerable
    {
        public IEnumerable<DynamicRecord> Items { get; set; }

        /// <summary>
        /// The empty list has no records, so no ownerList links are needed.
        /// </summary>
        public DynamicRecordList()
        {
            Items = new List<DynamicRecord>();
        }

        public DynamicRecordList(IEnumerable<DynamicRecord> items)
        {
            var itemList = items.ToList();
            itemList.ForEach(
                node =>
                {
                    node.ownerList = this;
                });
            Items = itemList;
        }

        public DynamicRecordList(IEnumerable<Core.Record> items)
        {
            // ToList is needed here: without it, Select would make fresh DynamicRecord instances
            // on every enumeration, and the ones given ownerList would not be the ones kept in
            // Items.
            var itemList = items.Select(x => new DynamicRecord(x)).ToList();
            itemList.ForEach(
                node =>
                {
                    node.ownerList = this;
                });
            Items = itemList;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            switch (binder.Name) {
                case "Where":
                    // The first argument is the predicate text and the rest fill its placeholders;
                    // for example, Where("Age > @0", 30) passes [30] as the values.
                    var query = args.First().ToString();
                    var parameters = args.Skip(1).ToArray();
                    result = new DynamicRecordList(Where<DynamicRecord>(query, parameters).ToList());
                    return true;
                case "OrderBy":
                    // Only the first argument is used as the ordering key; any further arguments
                    // are ignored.
                    result = new DynamicRecordList(OrderBy<DynamicRecord>(args.First().ToString()).ToList());
                    return true;
                default:
                    try
                    {
                        // Treats the name as a property of the Items collection first, e.g. Count
                        // on the underlying List. A MissingMethodException here moves on to a
                        // method call.
                        result = this.Items.GetType().InvokeMember(binder.Name, BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Public, null, this.Items, args);
                        return true;
                    }
                    catch (MissingMethodException)
                    {
                        try
                        {
                            // Static members are included, so static methods on the collection
                            // type are also reachable.
                            result = this.Items.GetType().InvokeMember(binder.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.InvokeMethod, null, this.Items, args);
                            return true;
                        }
                        catch (MissingMethodException)
                        {
                            try
                            {
                                // Last resort: an extension method found by name. Its
                                // MissingMethodException, when none exists, lands in the general
                                // catch below and returns false.
                                result = ExecuteExtensionMethod(args, binder.Name);
                                return true;
                            }
                            catch (TargetInvocationException)
                            {
                                // TargetInvocationException comes from the extension method itself
                                // throwing. The call still reports success, with a new
                                // DynamicRecord from its parameterless constructor as the result.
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
                        // Returning false lets the caller's dynamic binding report the failed
                        // member call.
                        result = null;
                        return false;
                    }
            }
        }

        private object ExecuteExtensionMethod(object[] args, string name, bool argsContainsThis = false)
        {
            // Try FindExtensionMethod for IEnumerable<DynamicRecord>, then for DynamicRecordList

            MethodInfo mi = ExtensionMethodFinder.FindExtensionMethod(typeof (IEnumerable<DynamicRecord>), args, name, false)
                            ?? ExtensionMethodFinder.FindExtensionMethod(typeof(DynamicRecordList), args, name, false);

            object result;
            if (mi != null)
            {
                // execute
                var x = mi.GetParameters().First();
                // The extension's first parameter decides the receiver. One declared on
                // DynamicRecordList gets this list, while one on IEnumerable<DynamicRecord> gets
                // Items.
                if (x.ParameterType == typeof(DynamicRecordList))
                {
                    // If we support this type natively execute passing in "this" as first param
                    IEnumerable<object> listArgs = new[] { this }.Concat(args);
                    // Extension methods are static, so Invoke gets a null target and the receiver
                    // is passed as the first argument.
                    result = mi.Invoke((object)null, listArgs.ToArray());
                }
                else
                {
                    //otherwise pass in the Items collection instead
                    IEnumerable<object> arrgs = new[] { this.Items }.Concat(args);
                    result = mi.Invoke((object)null, arrgs.ToArray());
                }
            }
            else
            {
                throw new MissingMethodException();
            }

            if (result == null)
            {
                return null;
            }

            // Wrapping sequence results keeps Where, OrderBy and the other dynamic calls available
            // on what comes back.
            if (result is IEnumerable<DynamicRecord>)
            {
                result = new DynamicRecordList((IEnumerable<DynamicRecord>)result);
            }

            return result;
        }

        public IEnumerator GetEnumerator()
        {
            return this.Items.GetEnumerator();
        }

        private IQueryable<T> Where<T>(string predicate, params object[] values)
        {
            // Casting through object lets the generic method compile; it only succeeds when T is
            // DynamicRecord, which is the only type the callers use.
            return DynamicQueryable.Where((IQueryable<T>)(object)Items.AsQueryable(), predicate, values);
        }

        private IQueryable<T> OrderBy<T>(string key)
        {
            return DynamicQueryable.OrderBy((IQueryable<T>)(object)this.Items.AsQueryable(), key);
        }
    }
}
