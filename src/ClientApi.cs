/*
 * Starter.Start builds a T, calls Initialize, blocks the calling thread for LifeSpan and then
 * calls Stop; if Initialize throws, the exception goes to standard error, the thread still sleeps,
 * and Stop is skipped. App<T>.Instance reads settings from a JSON file named after the type, such
 * as MqSettings.json. MqSettings turns those settings into a queue reader and an exchange writer,
 * each on its own new broker connection. Each endpoint opens one channel when it is first used,
 * and disposing an endpoint disposes its connection.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Foundry.IntegrationGateway.Common.ClientApi
{
    public abstract class Starter
    {
        public TimeSpan LifeSpan { get; set; }

        protected abstract void Initialize(string[] args = null);

        protected abstract void Stop();

        public static void Start<T>(string[] args) where T : Starter, new()
        {
            var starter = new T();
            try
            {
                starter.Initialize(args);
            }
            catch (Exception ex)
            {
                ReportErrorConsole(ex);
                // LifeSpan is read after Initialize fails, so if it was never set it is
                // TimeSpan.Zero and Start returns at once.
                Thread.Sleep(starter.LifeSpan);
                return;
            }
            Thread.Sleep(starter.LifeSpan);
            starter.Stop();
        }

        public static void ReportConsole(string message) => Console.WriteLine(message);

        public static void ReportErrorConsole(Exception ex) => Console.Error.WriteLine(ex);
    }

    public abstract class AppSettings
    {
    }

    public static class App<T> where T : AppSettings
    {
        /// <summary>
        /// A static initializer runs once for each closed type, so every later read reuses the same
        /// object. If the file is missing or unreadable, the first access throws.
        /// </summary>
        public static T Instance { get; } = JsonSerializer.Deserialize<T>(File.ReadAllText(typeof(T).Name + ".json"));
    }

    public class MqSettings : AppSettings
    {
        public string ReadFromQueueName { get; set; }
        public string WriteToExchangeName { get; set; }

        public MqReader CreateFromEndPoint() => new MqReader() { Connection = new ConnectionFactory().CreateConnection(), ReadFromQueueName = ReadFromQueueName };

        public MqWriter CreateToEndPoint() => new MqWriter() { Connection = new ConnectionFactory().CreateConnection(), WriteToExchangeName = WriteToExchangeName };
    }

    public abstract class MqEndPoint : IDisposable
    {
        private IModel _channel;

        public IConnection Connection { get; init; }

        /// <summary>
        /// The channel is created on first use and then reused, so Connection must already be set.
        /// </summary>
        protected IModel Channel => _channel ??= Connection.CreateModel();

        public void Dispose() => Connection.Dispose();
    }

    public class MqReader : MqEndPoint
    {
        public string ReadFromQueueName { get; init; }

        public void ReadFrom(Action<byte[]> handler)
        {
            var consumer = new EventingBasicConsumer(Channel);
            // ToArray copies the body, so the handler gets its own array.
            consumer.Received += (sender, message) => handler(message.Body.ToArray());
            // With autoAck set to true, a delivery counts as acknowledged when it arrives, so a
            // handler that throws does not cause redelivery. The call returns at once, and
            // messages reach the handler on the client's dispatch thread.
            Channel.BasicConsume(ReadFromQueueName, true, consumer);
        }
    }

    public class MqWriter : MqEndPoint
    {
        public string WriteToExchangeName { get; init; }

        /// <summary>
        /// The message is published with an empty routing key and no properties.
        /// </summary>
        public void WriteTo(byte[] data) => Channel.BasicPublish(WriteToExchangeName, "", null, data);
    }
}
