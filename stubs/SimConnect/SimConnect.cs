// Stand-in for the simulator's SimConnect managed library (Microsoft.FlightSimulator.SimConnect),
// which can't be had here. It reads and writes simulator.json instead of talking to the simulator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.FlightSimulator.SimConnect
{
    /// <summary>
    /// Connection to the "simulator": simulator.json beside this assembly, an object of simulation
    /// variables by name. Replies are queued, announced by posting the user event message to the
    /// window, and raised as events by ReceiveMessage.
    /// </summary>
    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;
        public const uint SIMCONNECT_UNUSED = 0xFFFFFFFF;

        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
        public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);
        public delegate void RecvAssignedObjectIdEventHandler(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data);

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvExceptionEventHandler OnRecvException;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;
        public event RecvAssignedObjectIdEventHandler OnRecvAssignedObjectId;

        /// <summary>
        /// Mono's internal XplatUI.PostMessage(IntPtr, Msg, IntPtr, IntPtr), or null where it does not exist.
        /// </summary>
        private static readonly MethodInfo postMessage = FindPostMessage();

        private readonly object sync = new object();
        private readonly Queue<SIMCONNECT_RECV> replies = new Queue<SIMCONNECT_RECV>();
        private readonly Dictionary<uint, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>> definitions =
            new Dictionary<uint, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>>();
        private readonly Dictionary<uint, Type> structs = new Dictionary<uint, Type>();
        private readonly string filePath;
        private readonly IntPtr hWnd;
        private readonly uint userEventWin32;
        private bool disposed;

        /// <summary>
        /// Opens the connection. Throws COMException when simulator.json does not exist (no simulator).
        /// </summary>
        public SimConnect(string name, IntPtr hWnd, uint userEventWin32, WaitHandle hEventHandle, uint configIndex)
        {
            filePath = Path.Combine(Path.GetDirectoryName(typeof(SimConnect).Assembly.Location), "simulator.json");
            if (!File.Exists(filePath))
            {
                throw new COMException("No simulator is running (" + filePath + " not found).", unchecked((int)0x80004005));
            }
            this.hWnd = hWnd;
            this.userEventWin32 = userEventWin32;
            Enqueue(new SIMCONNECT_RECV_OPEN());
        }

        /// <summary>
        /// Appends a variable to a data definition. Units are ignored: file values are used as they are.
        /// </summary>
        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            lock (sync)
            {
                Definition(DefineID).Add(new KeyValuePair<string, SIMCONNECT_DATATYPE>(DatumName, DatumType));
            }
        }

        /// <summary>
        /// Empties a data definition.
        /// </summary>
        public void ClearDataDefinition(Enum DefineID)
        {
            lock (sync)
            {
                Definition(DefineID).Clear();
            }
        }

        /// <summary>
        /// Sets the struct that replies for this definition are built as.
        /// </summary>
        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            lock (sync)
            {
                structs[Id(dwID)] = typeof(T);
            }
        }

        /// <summary>
        /// Queues one SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE reply read from the file, or a quit when the file is gone.
        /// </summary>
        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            Request(new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE(), RequestID, DefineID);
        }

        /// <summary>
        /// Queues one SIMCONNECT_RECV_SIMOBJECT_DATA reply read from the file (once, whatever the period).
        /// </summary>
        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
        {
            Request(new SIMCONNECT_RECV_SIMOBJECT_DATA(), RequestID, DefineID);
        }

        /// <summary>
        /// Writes the data's values, in order, into the file under the definition's variable names.
        /// The data is a struct (its fields), a single value, or an object[] of those.
        /// </summary>
        public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet)
        {
            SIMCONNECT_RECV failure = null;
            lock (sync)
            {
                if (disposed) return;
                List<KeyValuePair<string, SIMCONNECT_DATATYPE>> variables = Definition(DefineID);
                object[] values = Values(pDataSet).ToArray();
                JObject sim = ReadFile(out failure);
                if (sim != null && variables.Count > 0)
                {
                    for (int i = 0; i < variables.Count && i < values.Length; i++)
                    {
                        sim[variables[i].Key] = variables[i].Value == SIMCONNECT_DATATYPE.STRING256
                            ? new JValue(Convert.ToString(values[i], CultureInfo.InvariantCulture))
                            : new JValue(Convert.ToDouble(values[i], CultureInfo.InvariantCulture));
                    }
                    File.WriteAllText(filePath, sim.ToString(Formatting.Indented));
                }
            }
            if (failure != null) Enqueue(failure);
        }

        /// <summary>
        /// Raises the events of the queued replies, in order. Does nothing when the queue is empty.
        /// </summary>
        public void ReceiveMessage()
        {
            while (true)
            {
                SIMCONNECT_RECV reply;
                lock (sync)
                {
                    if (disposed || replies.Count == 0) return;
                    reply = replies.Dequeue();
                }
                Raise(reply);
            }
        }

        /// <summary>
        /// Closes the connection: queued replies are dropped and later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                replies.Clear();
            }
        }

        private void Request(SIMCONNECT_RECV_SIMOBJECT_DATA reply, Enum RequestID, Enum DefineID)
        {
            SIMCONNECT_RECV failure;
            lock (sync)
            {
                if (disposed) return;
                JObject sim = ReadFile(out failure);
                if (sim != null)
                {
                    reply.dwRequestID = Id(RequestID);
                    reply.dwData = BuildData(sim, DefineID);
                }
            }
            Enqueue(failure ?? reply);
        }

        /// <summary>
        /// The definition's values as the registered struct (only item), or as raw values without one.
        /// </summary>
        private object[] BuildData(JObject sim, Enum DefineID)
        {
            object[] values = Definition(DefineID)
                .Select(v => v.Value == SIMCONNECT_DATATYPE.STRING256 ? (object)ReadString(sim[v.Key]) : ReadDouble(sim[v.Key]))
                .ToArray();
            Type type;
            if (!structs.TryGetValue(Id(DefineID), out type)) return values;

            object data = Activator.CreateInstance(type);
            FieldInfo[] fields = Fields(type);
            for (int i = 0; i < fields.Length && i < values.Length; i++)
            {
                fields[i].SetValue(data, Convert.ChangeType(values[i], fields[i].FieldType, CultureInfo.InvariantCulture));
            }
            return new object[] { data };
        }

        /// <summary>
        /// Reads the file. Returns null with a quit reply when it is gone, or an exception reply when it is not a JSON object.
        /// </summary>
        private JObject ReadFile(out SIMCONNECT_RECV failure)
        {
            failure = null;
            if (!File.Exists(filePath))
            {
                failure = new SIMCONNECT_RECV();
                return null;
            }
            try
            {
                return JObject.Parse(File.ReadAllText(filePath));
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException)
            {
                failure = new SIMCONNECT_RECV_EXCEPTION();
                return null;
            }
        }

        private static string ReadString(JToken token)
        {
            JValue value = token as JValue;
            return value == null || value.Value == null ? "" : Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private static double ReadDouble(JToken token)
        {
            JValue value = token as JValue;
            if (value == null || value.Value == null) return 0;
            try
            {
                return Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The values of the data in order: a struct's fields, a single value, or each item of an object[].
        /// </summary>
        private static IEnumerable<object> Values(object data)
        {
            object[] items = data as object[];
            if (items != null) return items.SelectMany(Values);
            if (data == null || data is string || data.GetType().IsPrimitive) return new[] { data };
            return Fields(data.GetType()).Select(f => f.GetValue(data));
        }

        /// <summary>
        /// Instance fields in declaration order.
        /// </summary>
        private static FieldInfo[] Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(f => f.MetadataToken)
                .ToArray();
        }

        private List<KeyValuePair<string, SIMCONNECT_DATATYPE>> Definition(Enum DefineID)
        {
            List<KeyValuePair<string, SIMCONNECT_DATATYPE>> variables;
            if (!definitions.TryGetValue(Id(DefineID), out variables))
            {
                variables = new List<KeyValuePair<string, SIMCONNECT_DATATYPE>>();
                definitions[Id(DefineID)] = variables;
            }
            return variables;
        }

        private static uint Id(Enum id)
        {
            return Convert.ToUInt32(id, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Queues a reply and posts the user event message to the window, as the real library does.
        /// </summary>
        private void Enqueue(SIMCONNECT_RECV reply)
        {
            lock (sync)
            {
                if (disposed) return;
                replies.Enqueue(reply);
            }
            if (hWnd == IntPtr.Zero || postMessage == null) return;
            Type msg = postMessage.GetParameters()[1].ParameterType;
            postMessage.Invoke(null, new object[] { hWnd, Enum.ToObject(msg, userEventWin32), IntPtr.Zero, IntPtr.Zero });
        }

        private void Raise(SIMCONNECT_RECV reply)
        {
            if (reply is SIMCONNECT_RECV_OPEN) OnRecvOpen?.Invoke(this, (SIMCONNECT_RECV_OPEN)reply);
            else if (reply is SIMCONNECT_RECV_EXCEPTION) OnRecvException?.Invoke(this, (SIMCONNECT_RECV_EXCEPTION)reply);
            else if (reply is SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE) OnRecvSimobjectDataBytype?.Invoke(this, (SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE)reply);
            else if (reply is SIMCONNECT_RECV_SIMOBJECT_DATA) OnRecvSimobjectData?.Invoke(this, (SIMCONNECT_RECV_SIMOBJECT_DATA)reply);
            else if (reply is SIMCONNECT_RECV_ASSIGNED_OBJECT_ID) OnRecvAssignedObjectId?.Invoke(this, (SIMCONNECT_RECV_ASSIGNED_OBJECT_ID)reply);
            else OnRecvQuit?.Invoke(this, reply);
        }

        private static MethodInfo FindPostMessage()
        {
            Assembly forms = typeof(Control).Assembly;
            Type xplatUI = forms.GetType("System.Windows.Forms.XplatUI");
            Type msg = forms.GetType("System.Windows.Forms.Msg");
            if (xplatUI == null || msg == null) return null;
            return xplatUI.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
        }
    }
}
