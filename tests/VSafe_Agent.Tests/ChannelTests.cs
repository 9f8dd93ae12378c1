using System;
using System.Threading.Tasks;
using VSafe_Agent.Backup;
using Xunit;

// Os testes gravam na pasta de dados compartilhada do agente: rodam um de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VSafe_Agent.Tests
{
    public class ChannelTests
    {
        [Fact]
        public async Task ItensSaemNaOrdemEmQueForamEscritos()
        {
            var canal = new Channel<int>();
            await canal.WriteAsync(1);
            await canal.WriteAsync(2);

            Assert.Equal(1, await canal.ReadAsync());
            Assert.Equal(2, await canal.ReadAsync());
        }

        [Fact]
        public async Task ReadAllToListAsyncDevolveTodosAposComplete()
        {
            var canal = new Channel<string>();
            await canal.WriteAsync("a");
            await canal.WriteAsync("b");
            canal.Complete();

            Assert.Equal(new[] { "a", "b" }, await canal.ReadAllToListAsync());
            Assert.True(canal.IsCompleted);
        }

        [Fact]
        public async Task ReadAsyncEmCanalConcluidoEVazioLanca()
        {
            var canal = new Channel<int>();
            canal.Complete();

            await Assert.ThrowsAsync<InvalidOperationException>(() => canal.ReadAsync());
        }
    }
}
