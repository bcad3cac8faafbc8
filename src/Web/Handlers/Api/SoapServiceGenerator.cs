/*
 * The service type is built once per AppDomain, lazily and under a lock, and later calls get the
 * cached type. Each generated web method takes the API key as its first argument and checks it
 * first. It then copies its other arguments by name into a dictionary and calls InvokeMethod with
 * its own name. Depending on the method's return kind, it converts the result to a DataTable or
 * DataSet, discards it, or unboxes it. BuildDataTable and BuildDataSet flatten results into
 * ADO.NET tables by reflecting over their public properties.
 */
using Privobex.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Web.Services;
using System.Web.Services.Protocols;

#nullable disable
namespace Privobex.Web.Handlers.Api
{
  /// <summary>
  /// Builds one ASMX service type at runtime whose web methods forward to the registered
  /// NativeApiMethodInfo methods, checking the API key first.
  /// </summary>
  public static class SoapServiceGenerator
  {
    /// <summary>
    /// Guards the one-time build, so that simultaneous first requests do not each emit an assembly.
    /// </summary>
    private static readonly object lockObject = new object();
    /// <summary>
    /// Cached service type; once it is set, the rootNamespace of later calls is ignored.
    /// </summary>
    private static Type soapServiceType;

    /// <summary>
    /// Emitted IL finds this method, InvokeMethod, BuildDataTable and BuildDataSet through
    /// Type.GetMethod by name. That call sees only public members and throws
    /// AmbiguousMatchException on overloads, so each of these must stay public, static and
    /// unoverloaded.
    /// </summary>
    public static void ValidateApiKey(string apiKey) => ApiKeySecuredHandler.ValidateKey(apiKey);

    /// <summary>
    /// The generated method passes its own name, which is proc.Name, so this lookup succeeds only
    /// while Methods is keyed by that name.
    /// </summary>
    public static object InvokeMethod(string methodName, IReadOnlyDictionary<string, object> args)
    {
      return NativeApiMethodInfo.Methods[methodName].Invoke(args);
    }

    /// <summary>
    /// One table per public property of the result, with the DataSet named after the result's type;
    /// a null result gives an empty DataSet.
    /// </summary>
    public static DataSet BuildDataSet(object data)
    {
      if (data == null)
        return new DataSet();
      DataSet dataSet = new DataSet(data.GetType().Name);
      // Each property value goes through BuildDataTable, so a collection property becomes a
      // multi-row table and any other non-null value becomes a one-row table.
      foreach (PropertyInfo property in data.GetType().GetProperties())
      {
        DataTable dataTable = SoapServiceGenerator.BuildDataTable(property.GetValue(data));
        // Two results of one row type would share its name, so a later one takes the property's.
        if (dataSet.Tables.Contains(dataTable.TableName))
          dataTable.TableName = property.Name;
        dataSet.Tables.Add(dataTable);
      }
      return dataSet;
    }

    /// <summary>
    /// A null result, such as a row that was not found, gives an empty table.
    /// </summary>
    public static DataTable BuildDataTable(object data)
    {
      if (data == null)
        return new DataTable();
      if (data is IEnumerable items)
      {
        // The row type is the T of the first IEnumerable<T> the collection implements, so a
        // List<Order> gives Order columns and one row per item. A collection that implements only
        // non-generic IEnumerable makes First throw InvalidOperationException.
        Type type1 = data.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof (IEnumerable<>)).GetGenericArguments()[0];
        PropertyInfo[] properties = type1.GetProperties();
        DataTable dataTable = SoapServiceGenerator.CreateDataTable(type1);
        foreach (object obj in items)
        {
          DataRow row = dataTable.NewRow();
          foreach (PropertyInfo propertyInfo in properties)
            row[propertyInfo.Name] = propertyInfo.GetValue(obj) ?? DBNull.Value;
          dataTable.Rows.Add(row);
        }
        return dataTable;
      }
      // Any other object becomes a table with exactly one row holding its property values.
      DataTable dataTable1 = SoapServiceGenerator.CreateDataTable(data.GetType());
      DataRow row1 = dataTable1.NewRow();
      foreach (PropertyInfo property in data.GetType().GetProperties())
        row1[property.Name] = property.GetValue(data) ?? DBNull.Value;
      dataTable1.Rows.Add(row1);
      return dataTable1;
    }

    /// <summary>
    /// Creates one column per public property of rowType. A Nullable&lt;T&gt; property gets a
    /// column of type T, since DataColumn does not accept Nullable types, so an int? property gives
    /// an int column that holds DBNull for null. YNIndicator, nullable or not, gets a string
    /// column.
    /// </summary>
    private static DataTable CreateDataTable(Type rowType)
    {
      DataTable dataTable = new DataTable(rowType.Name);
      foreach (PropertyInfo property in rowType.GetProperties())
      {
        Type underlyingType = property.PropertyType;
        if (underlyingType == typeof (YNIndicator) || underlyingType == typeof (YNIndicator?))
          underlyingType = typeof (string);
        dataTable.Columns.Add(property.Name, Nullable.GetUnderlyingType(underlyingType) ?? underlyingType);
      }
      return dataTable;
    }

    internal static Type GetWebServiceType(string rootNamespace)
    {
      lock (SoapServiceGenerator.lockObject)
      {
        if (SoapServiceGenerator.soapServiceType == null)
          SoapServiceGenerator.soapServiceType = SoapServiceGenerator.BuildServiceAssembly(rootNamespace);
        return SoapServiceGenerator.soapServiceType;
      }
    }

    /// <summary>
    /// Builds a run-only, in-memory assembly whose type derives from WebService and carries
    /// WebService and WS-I Basic Profile 1.1 binding attributes. CreateType comes only after every
    /// method is defined, because the finished type cannot change.
    /// </summary>
    private static Type BuildServiceAssembly(string rootNamespace)
    {
      TypeBuilder svc = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(rootNamespace + ".Web.Soap.Generated"), AssemblyBuilderAccess.Run).DefineDynamicModule(rootNamespace + ".Web.Soap.Generated").DefineType(rootNamespace + ".Web.Soap.Generated.ApiService", TypeAttributes.Public | TypeAttributes.Sealed, typeof (WebService));
      svc.SetCustomAttribute(new CustomAttributeBuilder(typeof (WebServiceAttribute).GetConstructor(Type.EmptyTypes), new object[0], new PropertyInfo[1]
      {
        typeof (WebServiceAttribute).GetProperty("Namespace")
      }, new object[] { "http://services.example/" }));
      svc.SetCustomAttribute(new CustomAttributeBuilder(typeof (WebServiceBindingAttribute).GetConstructor(Type.EmptyTypes), new object[0], new PropertyInfo[1]
      {
        typeof (WebServiceBindingAttribute).GetProperty("ConformsTo")
      }, new object[] { WsiProfiles.BasicProfile1_1 }));
      foreach (NativeApiMethodInfo proc in NativeApiMethodInfo.Methods.Values)
        SoapServiceGenerator.BuildServiceMethod(proc, svc);
      return svc.CreateType();
    }

    private static void BuildServiceMethod(NativeApiMethodInfo proc, TypeBuilder svc)
    {
      // Row and Table both return DataTable, Set returns DataSet and Void returns nothing, while
      // OutParameter keeps the CLR method's own return type.
      Type type = AH.Switch<NativeApiMethodReturnType, Type>(proc.ReturnType).Case(NativeApiMethodReturnType.Void, typeof (void)).Case(NativeApiMethodReturnType.Row, typeof (DataTable)).Case(NativeApiMethodReturnType.Table, typeof (DataTable)).Case(NativeApiMethodReturnType.Set, typeof (DataSet)).Case(NativeApiMethodReturnType.OutParameter, proc.Method.ReturnType).End();
      MethodBuilder method = svc.DefineMethod(proc.Name, MethodAttributes.Public, type, new Type[] { typeof (string) }.Concat(proc.Parameters.Select(p => p.SoapType)).ToArray());
      method.SetCustomAttribute(new CustomAttributeBuilder(typeof (WebMethodAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
      ILGenerator il = method.GetILGenerator();
      // Argument 0 is the service instance, so argument 1 is the API key, and the key check is
      // emitted before any other step.
      il.Emit(OpCodes.Ldarg_1);
      il.Emit(OpCodes.Call, typeof (SoapServiceGenerator).GetMethod(nameof (ValidateApiKey)));
      LocalBuilder local = il.DeclareLocal(typeof (Dictionary<string, object>));
      il.Emit(OpCodes.Newobj, typeof (Dictionary<string, object>).GetConstructor(Type.EmptyTypes));
      SoapServiceGenerator.StoreLocal(il, local);
      // DefineParameter positions start at 1, with 0 for the return value. Here they match the IL
      // argument numbers, since argument 0 is this: the third method parameter, index 2, is
      // position 4 and is loaded with Ldarg_S 4.
      method.DefineParameter(1, ParameterAttributes.None, "API_Key");
      for (int index = 0; index < proc.Parameters.Count; ++index)
      {
        ParameterBuilder parameter = method.DefineParameter(index + 2, ParameterAttributes.None, proc.Parameters[index].Name);
        SoapServiceGenerator.LoadLocal(il, local);
        il.Emit(OpCodes.Ldstr, proc.Parameters[index].Name);
        SoapServiceGenerator.LoadArg(il, parameter.Position);
        // Dictionary Add takes object, so value-type arguments are boxed first.
        if (proc.Parameters[index].SoapType.IsValueType)
          il.Emit(OpCodes.Box, proc.Parameters[index].SoapType);
        // Parameter names become dictionary keys; two parameters with the same name make Add throw
        // ArgumentException when the web method is called.
        il.Emit(OpCodes.Call, typeof (Dictionary<string, object>).GetMethod("Add"));
      }
      // Pushes the name and then the dictionary, which matches the order of
      // InvokeMethod(methodName, args).
      il.Emit(OpCodes.Ldstr, method.Name);
      SoapServiceGenerator.LoadLocal(il, local);
      il.Emit(OpCodes.Call, typeof (SoapServiceGenerator).GetMethod(nameof (InvokeMethod)));
      // Both DataTable kinds go through BuildDataTable. For OutParameter, Unbox_Any unboxes a
      // value type, or casts a reference type, to the declared return type.
      if (type == typeof (DataTable))
        il.Emit(OpCodes.Call, typeof (SoapServiceGenerator).GetMethod(nameof (BuildDataTable)));
      else if (type == typeof (DataSet))
        il.Emit(OpCodes.Call, typeof (SoapServiceGenerator).GetMethod(nameof (BuildDataSet)));
      else if (type == typeof (void))
        il.Emit(OpCodes.Pop);
      else
        il.Emit(OpCodes.Unbox_Any, type);
      il.Emit(OpCodes.Ret);
    }

    /// <summary>
    /// Emits the shortest ldarg form: dedicated opcodes for 0 to 3, Ldarg_S up to 255, and Ldarg
    /// beyond that.
    /// </summary>
    private static void LoadArg(ILGenerator il, int index)
    {
      if (index < 0 || index > ushort.MaxValue)
        throw new ArgumentOutOfRangeException();
      switch (index)
      {
        case 0:
          il.Emit(OpCodes.Ldarg_0);
          break;
        case 1:
          il.Emit(OpCodes.Ldarg_1);
          break;
        case 2:
          il.Emit(OpCodes.Ldarg_2);
          break;
        case 3:
          il.Emit(OpCodes.Ldarg_3);
          break;
        default:
          if (index <= byte.MaxValue)
            il.Emit(OpCodes.Ldarg_S, (byte) index);
          else
            il.Emit(OpCodes.Ldarg, (int) (ushort) index);
          break;
      }
    }

    private static void LoadConst(ILGenerator il, int value)
    {
      il.EmitLoadInt32(value);
    }

    /// <summary>
    /// Makes the same shortest-form choice as LoadArg, by the local's slot index; StoreLocal
    /// mirrors it for stores.
    /// </summary>
    private static void LoadLocal(ILGenerator il, LocalBuilder local)
    {
      switch (local.LocalIndex)
      {
        case 0:
          il.Emit(OpCodes.Ldloc_0);
          break;
        case 1:
          il.Emit(OpCodes.Ldloc_1);
          break;
        case 2:
          il.Emit(OpCodes.Ldloc_2);
          break;
        case 3:
          il.Emit(OpCodes.Ldloc_3);
          break;
        default:
          if (local.LocalIndex <= byte.MaxValue)
            il.Emit(OpCodes.Ldloc_S, (byte) local.LocalIndex);
          else
            il.Emit(OpCodes.Ldloc, (int) (ushort) local.LocalIndex);
          break;
      }
    }

    private static void StoreLocal(ILGenerator il, LocalBuilder local)
    {
      switch (local.LocalIndex)
      {
        case 0:
          il.Emit(OpCodes.Stloc_0);
          break;
        case 1:
          il.Emit(OpCodes.Stloc_1);
          break;
        case 2:
          il.Emit(OpCodes.Stloc_2);
          break;
        case 3:
          il.Emit(OpCodes.Stloc_3);
          break;
        default:
          if (local.LocalIndex <= byte.MaxValue)
            il.Emit(OpCodes.Stloc_S, (byte) local.LocalIndex);
          else
            il.Emit(OpCodes.Stloc, (int) (ushort) local.LocalIndex);
          break;
      }
    }
  }
}
