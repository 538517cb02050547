/*
 * Tests CoreServices helpers: BusinessObjectFactory lookup by ProgId, the ParentThreadId that
 * PriTaskFactory and AsyncUtil pass on, InvokeIfRequired across threads, registry reads with
 * defaults, and DataTableToString. The two Clientes classes give the factory a plain ProgId and a
 * public-sector one to choose between.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Drarotro.Platform.CoreServices100;
using Drarotro.Platform.CoreServices100.ExtensionMethods;
using Microsoft.Win32;
using Xunit;

namespace Tests.CoreServices
{
    [ProgId("TestBO.Clientes")]
    public class ClientesBO { }

    /// <summary>
    /// Because it derives from ClientesBO, this public-sector class can be returned where
    /// ClientesBO is asked for.
    /// </summary>
    [ProgId("TestBOPS.Clientes")]
    public class ClientesPSBO : ClientesBO { }

    public class HelperTests
    {
        [Fact]
        public void BusinessObjectFactory_CreatesByProgIdWithPublicSectorFirst()
        {
            var factory = new BusinessObjectFactory();

            // As asserted, prefix TestBO and name Clientes find the TestBO.Clientes class, and a
            // name with no match gives null.
            Assert.IsType<ClientesBO>(factory.GetBusinessObject<ClientesBO>("TestBO", "Clientes"));
            Assert.Null(factory.GetBusinessObject<ClientesBO>("TestBO", "Fornecedores"));
            factory.PublicSector = true;
            Assert.IsType<ClientesPSBO>(factory.GetBusinessObject<ClientesBO>("TestBO", "Clientes"));
            // HelperTests has no ProgId, so it is found by its full type name.
            Assert.IsType<HelperTests>(factory.GetBusinessObject<HelperTests>("Tests.CoreServices", "HelperTests"));
        }

        [Fact]
        public void TaskHelpers_PassTheParentThreadId()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            object seen = null, nested = null;

            // The new thread's ParentThreadId slot holds the caller's managed thread id, and code
            // run through RunSync inside the task sees the same value.
            PriTaskFactory.StartNewThread(() => seen = Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId"))).Wait();
            var task = PriTaskFactory.GetNewTask(() =>
                nested = AsyncUtil.RunSync(() => Task.FromResult(Thread.GetData(Thread.GetNamedDataSlot("ParentThreadId")))));
            task.Start();
            task.Wait();

            Assert.Equal(caller, seen);
            Assert.Equal(caller, nested);
            // RunSync rethrows the task's own exception type, not an AggregateException.
            Assert.Throws<InvalidOperationException>(() => AsyncUtil.RunSync(() => Task.Run(() => throw new InvalidOperationException())));
        }

        [Fact]
        public void InvokeIfRequired_RunsTheActionOnTheControlFromAnotherThread() => WindowsFormsThread.Run(() =>
        {
            using (var form = new Form())
            {
                // Reading Handle creates the native handle, which the Invoke from the pool thread
                // needs. The DoEvents loop keeps this thread processing messages, so the
                // marshalled call runs instead of waiting forever.
                _ = form.Handle;
                Form target = null;
                var task = Task.Run(() => form.InvokeIfRequired(f => target = f));
                while (!task.IsCompleted)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                Assert.Same(form, target);
            }
        });

        [Fact]
        public void ReadRegistryValue_ReturnsValueOrDefault()
        {
            var path = @"Software\DrarotroTests\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("Pasta", @"C:\ERP");
            }

            Assert.Equal(@"C:\ERP", RegistryHelper.ReadRegistryValue(Registry.CurrentUser, path, "Pasta", "none"));
            // A missing value and a missing key both give the default.
            Assert.Equal("none", RegistryHelper.ReadRegistryValue(Registry.CurrentUser, path, "Outra", "none"));
            Assert.Equal("none", RegistryHelper.ReadRegistryValue(Registry.CurrentUser, path + @"\x", "Pasta", "none"));
            Registry.CurrentUser.DeleteSubKeyTree(path);
        }

        [Fact]
        public void DataTableToString_WritesHeaderAndRows()
        {
            var table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B", typeof(int));
            table.Rows.Add("x", 1);
            table.Rows.Add("y", DBNull.Value);

            // Columns are joined by the separator and DBNull shows as empty. Every line, the last
            // one too, ends with Environment.NewLine.
            Assert.Equal("A|B" + Environment.NewLine + "x|1" + Environment.NewLine + "y|" + Environment.NewLine, table.DataTableToString("|"));
        }
    }
}
