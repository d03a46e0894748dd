/*
 * Receives text commands over a named pipe and delivers them to the thread that started the
 * server. Start captures that thread's synchronization context and launches one background
 * listener per allowed instance. Each listener loops: it creates a pipe instance, waits for a
 * client, reads until the client closes, and posts ParamsRecived with the raw text. Subscribers
 * then call Get to turn the text into a TaskCommands. Dispose sets a flag and disposes the streams
 * still waiting for a client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Allabex.Core.Repmaker.NamedPipes
{
    /// <summary>
    /// Сервер именованного канала: каждый клиент пишет один текст команды (Unicode) и закрывает канал.
    /// События передаются в контекст синхронизации потока, вызвавшего Start.
    /// </summary>
    public class PipeServer : IDisposable
    {
        private readonly string name;
        private readonly int instances;
        /// <summary>
        /// Streams currently waiting for a client, kept so Dispose can close them; guarded by
        /// locking the list itself.
        /// </summary>
        private readonly List<NamedPipeServerStream> streams = new List<NamedPipeServerStream>();
        private SynchronizationContext context;
        /// <summary>
        /// Volatile so listener threads see the flag set by Dispose without taking a lock.
        /// </summary>
        private volatile bool disposed;

        public event EventHandler<SendParamsEventArgs> ParamsRecived;
        public event EventHandler<ErrorMessageEventArgs> ErrorMessageRecived;

        public PipeServer(string name, int instances)
        {
            this.name = name;
            this.instances = instances;
        }

        public void Start()
        {
            // Without a current context, the default one posts to the thread pool, so handlers
            // then run away from the starting thread.
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            for (int i = 0; i < instances; i++)
                new Thread(Listen) {IsBackground = true, Name = name}.Start();
        }

        private void Listen()
        {
            while (!disposed)
            {
                try
                {
                    // The last argument caps the server instances of this pipe name at instances,
                    // which matches the number of listener threads.
                    using (var stream = new NamedPipeServerStream(name, PipeDirection.InOut, instances))
                    {
                        lock (streams) streams.Add(stream);
                        stream.WaitForConnection();
                        // ReadToEnd returns only when the client closes its end, so each
                        // connection carries exactly one command, in UTF-16.
                        string text = new StreamReader(stream, Encoding.Unicode).ReadToEnd();
                        lock (streams) streams.Remove(stream);
                        context.Post(delegate
                            {
                                if (ParamsRecived != null) ParamsRecived(this, new SendParamsEventArgs {Params = text});
                            }, null);
                    }
                }
                catch (Exception e)
                {
                    // After Dispose the exception is expected and the thread ends quietly;
                    // otherwise the error is reported and the loop retries after one second, so a
                    // persistent failure does not spin.
                    if (disposed) return;
                    Error(String.Format("Ошибка именованного канала {0}: {1}", name, e.Message));
                    Thread.Sleep(1000);
                }
            }
        }

        private void Error(string message)
        {
            context.Post(delegate
                {
                    if (ErrorMessageRecived != null) ErrorMessageRecived(this, new ErrorMessageEventArgs {ErrorMessage = message});
                }, null);
        }

        /// <summary>
        /// Команда, переданная текстом (с "@task:" или без), или null
        /// </summary>
        public TaskCommands Get(string parameters)
        {
            // Trailing nulls are stripped first; for example "@task:NameReport=A\0\0" becomes
            // "NameReport=A".
            string text = parameters.TrimEnd('\0');
            if (text.StartsWith("@task:")) text = text.Substring(6);
            if (text.Trim() == "") return null;
            try
            {
                var command = new TaskCommands(text);
                // If any "|"-separated event is Copy or DeSerializable, the command is rebuilt
                // from the Base64 text in SerializableData, and the outer fields are discarded.
                foreach (string s in command.DoEvent.Split('|'))
                    if (s == RepmakerEnum.DoEventEnum.Copy.ToString() || s == RepmakerEnum.DoEventEnum.DeSerializable.ToString())
                        return command.Deserializable(command.SerializableData);
                return command;
            }
            catch (Exception e)
            {
                // A parse failure is reported through ErrorMessageRecived and yields null, the
                // same result as empty text.
                Error(String.Format("Неверная команда в канале {0}: {1}", name, e.Message));
                return null;
            }
        }

        public void Dispose()
        {
            disposed = true;
            lock (streams)
                foreach (NamedPipeServerStream stream in streams)
                    stream.Dispose();
        }

        public class SendParamsEventArgs : EventArgs
        {
            public string Params { get; set; }
        }

        public class ErrorMessageEventArgs : EventArgs
        {
            public string ErrorMessage { get; set; }
        }
    }
}
