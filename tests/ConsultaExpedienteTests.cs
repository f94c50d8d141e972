/*
 * Runs the plugin's three queries for a CNPJ set to answer from files: each query key maps to a
 * file under controle named CNPJ.key, and that file's text comes back as the city reply. The first
 * test stores one reply under three keys and expects the same invoice from the lot, RPS and range
 * queries. The second test expects E99 for a key with no file and for a key that leads out of
 * controle.
 */
using System;
using System.IO;
using System.Xml.Linq;
using nfsecomum;
using nfsetipos;
using Xunit;

// With consultaExpediente = "sim" the queries call no city: they read the cached city reply.
public class ConsultaExpedienteTests
{
	private readonly IPluginSolucao plugin = Ambiente.Plugin();
	/// <summary>
	/// The reply every file in these tests holds, read from the dados folder beside the test
	/// binaries.
	/// </summary>
	private readonly string dados = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dados", "EnviarLoteRpsSincronoResposta.xml"));

	private XElement ConsultaLote(string protocolo)
	{
		string resposta = "";
		// URL and certificate are null, as nothing here goes to a city.
		plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Ambiente.Prestador(Ambiente.CnpjExpediente), Protocolo = protocolo } }, null, null, ref resposta);
		return XElement.Parse(resposta);
	}

	[Fact]
	public void AsTresConsultasLeemARespostaGuardada()
	{
		Directory.CreateDirectory("controle");
		// One key per query: the lot protocol, the RPS as number.series.type (55, A, 1 below), and
		// an NFS-e number.
		foreach (string chave in new[] { "PROTO7", "55.A.1", "2026000000042" })
			File.WriteAllText(Path.Combine("controle", Ambiente.CnpjExpediente + "." + chave), dados);

		XElement lote = ConsultaLote("PROTO7");
		string rps = "", faixa = "";
		plugin.BeltaroConsultarNfseRps(new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio { Prestador = Ambiente.Prestador(Ambiente.CnpjExpediente), IdentificacaoRps = new tcIdentificacaoRps { Numero = "55", Serie = "A", Tipo = 1 } } }, null, null, ref rps);
		plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio { Prestador = Ambiente.Prestador(Ambiente.CnpjExpediente), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = "2026000000040", NumeroNfseFinal = "2026000000042" } } }, null, null, ref faixa);

		Assert.Equal("4", Ambiente.Texto(lote, "Situacao"));
		foreach (XElement resposta in new[] { lote, XElement.Parse(rps), XElement.Parse(faixa) })
		{
			Assert.Equal(new[] { "2026000000042" }, Ambiente.Numeros(resposta));
			Assert.Equal("55", Ambiente.Texto(Ambiente.Elementos(resposta, "IdentificacaoRps")[0], "Numero"));
			Assert.Equal("2026-12-01T00:00:00", Ambiente.Texto(resposta, "Competencia"));
		}
	}

	[Fact]
	public void ArquivoAusenteOuForaDaPastaControleDaE99()
	{
		// If named like the files above, the second protocol gives controle/CNPJ./../../segredo,
		// which resolves to this file in the working directory, yet the query must still answer
		// E99.
		File.WriteAllText("segredo", dados);

		foreach (string protocolo in new[] { "NAOEXISTE", "/../../segredo" })
		{
			XElement resposta = ConsultaLote(protocolo);
			Assert.Equal("1", Ambiente.Texto(resposta, "Situacao"));
			Assert.Equal("E99", Ambiente.Texto(resposta, "Codigo"));
			Assert.Empty(Ambiente.Elementos(resposta, "CompNfse"));
		}
	}
}
