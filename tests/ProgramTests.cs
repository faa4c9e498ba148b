/*
 * Runs one relay end to end against a live broker. It needs both JSON settings files and sends one
 * malformed order and one well-formed order.
 */
using System;
using System.Text;
using Foundry.IntegrationGateway.Common.ClientApi;
using Foundry.IntegrationGateway.Components.ZalreMex;
using RabbitMQ.Client;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void RelaysEachGoodMessageAndSkipsABrokenOne()
    {
        var mq = App<MqSettings>.Instance;
        using var connection = new ConnectionFactory().CreateConnection();
        using var channel = connection.CreateModel();
        channel.QueueDeclare(mq.ReadFromQueueName, false, false, false);
        // The output queue is bound before Main runs, so published messages are not dropped for
        // lack of a route.
        var output = channel.QueueDeclare().QueueName;
        channel.QueueBind(output, mq.WriteToExchangeName, "");
        channel.BasicPublish("", mq.ReadFromQueueName, null, Encoding.UTF8.GetBytes("<order>"));
        channel.BasicPublish("", mq.ReadFromQueueName, null, Encoding.UTF8.GetBytes("<order><customer>Zoë</customer></order>"));
        // App<Settings>.Instance is cached, so later reads of it in this process see this change.
        App<Settings>.Instance.LifeSpan = TimeSpan.FromSeconds(3);

        Program.Main(null);

        // Only the well-formed message should arrive, because "<order>" has no closing tag.
        Assert.Equal(1u, channel.MessageCount(output));
        Assert.Equal("<buyer>Zoë</buyer>", Encoding.UTF8.GetString(channel.BasicGet(output, true).Body.Span));
    }
}
