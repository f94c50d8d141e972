using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using nfsecomum;
using nfsetipos;
using plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the tests share: the settings, the plug-in as the host joins it, the city stand-in on a
// free loopback port, and the host's requests.
public static class Ambiente
{
	/// <summary>
	/// The two providers differ only in the consultaExpediente complement written to
	/// configurador.xml.
	/// </summary>
	public const string CnpjExpediente = "11111111000191";
	public const string Cnpj = "22222222000191";
	public static readonly X509Certificate2 Certificado = new X509Certificate2();
	public static readonly string Url = IniciaCidade();

	static Ambiente()
	{
		File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configurador.xml"),
			"<configurador><prestador cnpj=\"" + CnpjExpediente + "\"><complemento nome=\"consultaExpediente\" valor=\"sim\"/></prestador>" +
			"<prestador cnpj=\"" + Cnpj + "\"><complemento nome=\"consultaExpediente\" valor=\"nao\"/></prestador></configurador>");
	}

	public static IPluginSolucao Plugin()
	{
		return new plugin_webiss2_sinc_rtc();
	}

	/// <summary>
	/// Port 0 lets the system pick a free port, which is read back and then released for
	/// HttpListener to take.
	/// </summary>
	public static int PortaLivre()
	{
		TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 0);
		ouvinte.Start();
		int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
		ouvinte.Stop();
		return porta;
	}

	private static string IniciaCidade()
	{
		int porta = PortaLivre();
		new webiss.Servidor(porta).Iniciar();
		return "http://127.0.0.1:" + porta + "/ws/nfse.asmx";
	}

	/// <summary>
	/// More than 11 digits picks Cnpj, else Cpf: the 14-digit provider number gives Cnpj, an
	/// 11-digit number gives Cpf.
	/// </summary>
	public static tcCpfCnpj CpfCnpj(string numero)
	{
		return new tcCpfCnpj { Item = numero, ItemElementName = numero.Length > 11 ? ItemChoiceType.Cnpj : ItemChoiceType.Cpf };
	}

	public static tcIdentificacaoPrestador Prestador(string cnpj)
	{
		return new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(cnpj), InscricaoMunicipal = "12345" };
	}

	// A lot of one RPS per number: a service of 1000.00 in São Paulo at 2%, ISS not withheld,
	// PIS and COFINS withheld (tpRetPisCofins 1) from a buyer with a CNPJ.
	public static BeltaroEnviarLoteRpsEnvio Lote(params string[] numerosRps)
	{
		return new BeltaroEnviarLoteRpsEnvio
		{
			EnviarLoteRpsEnvio = new EnviarLoteRpsEnvio { LoteRps = new tcLoteRps { Id = "1", NumeroLote = "1", CpfCnpj = CpfCnpj(Cnpj), InscricaoMunicipal = "12345", QuantidadeRps = numerosRps.Length,
				ListaRps = numerosRps.Select(numero => new tcDeclaracaoPrestacaoServico { InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico
				{
					Rps = new tcInfRps { Id = numero, IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = 1 }, DataEmissao = DateTime.Today, Status = 1 },
					Competencia = DateTime.Today,
					Servico = new tcDadosServico
					{
						Valores = new tcValoresDeclaracaoServico { ValorServicos = 1000m, ValorPis = 6.5m, ValorCofins = 30m, ValorIss = 20m, ValorIssSpecified = true, Aliquota = 2m, AliquotaSpecified = true },
						IssRetido = 2, ItemListaServico = "1401", Discriminacao = "Revisão do veículo", CodigoMunicipio = 3550308, ExigibilidadeISS = 1, tpRetPisCofins = "1"
					},
					Prestador = Prestador(Cnpj),
					Tomador = new tcDadosTomador
					{
						IdentificacaoTomador = new tcIdentificacaoTomador { CpfCnpj = CpfCnpj("33444555000100") },
						RazaoSocial = "Cliente Ltda",
						Endereco = new tcEndereco { Endereco = "Rua A", Numero = "10", Bairro = "Centro", CodigoMunicipio = 3550308, Uf = "SP", Cep = "01001000" }
					},
					OptanteSimplesNacional = 2, IncentivoFiscal = 2
				} }).ToArray() } },
			ComplementoServicos = new[] { new ComplementoServico { Servico = new tcDadosServico() } },
			ComplementoLote = new ComplementoLote { DadosPrestador = new tcDadosPrestador { Endereco = new tcEndereco { CodigoMunicipio = 3550308 } } }
		};
	}

	public static BeltaroConsultarNfseRpsEnvio ConsultaRps(string numero)
	{
		return new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio { Prestador = Prestador(Cnpj), IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A", Tipo = 1 } } };
	}

	public static CancelarNfseEnvio Cancelamento(string numero)
	{
		return new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = new tcInfPedidoCancelamento { Id = "C1", CodigoCancelamento = 2,
			IdentificacaoNfse = new tcIdentificacaoNfse { Numero = numero, CpfCnpj = CpfCnpj(Cnpj), InscricaoMunicipal = "12345", CodigoMunicipio = 3550308 } } } };
	}

	public static tcInfDeclaracaoPrestacaoServico Rps(BeltaroEnviarLoteRpsEnvio lote, int i)
	{
		return lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
	}

	/// <summary>
	/// A fresh plug-in is made unless one is passed; XElement.Parse throws if the reply is not XML.
	/// </summary>
	public static XElement Envia(BeltaroEnviarLoteRpsEnvio lote, IPluginSolucao plugin = null)
	{
		string resposta = "";
		(plugin ?? Plugin()).BeltaroEnviarLoteRpsSincrono(lote, Url, Certificado, 1, 0, ref resposta);
		return XElement.Parse(resposta);
	}

	// The invoice numbers of a reply, in order.
	public static string[] Numeros(XElement resposta)
	{
		return Elementos(resposta, "InfNfse").Select(e => Elementos(e, "Numero").First().Value).ToArray();
	}

	public static XElement[] Elementos(XElement pai, string nome)
	{
		// Matches on local name only, so the abrasf namespace and any prefix are ignored.
		return pai.Descendants().Where(e => e.Name.LocalName == nome).ToArray();
	}

	public static string Texto(XElement pai, string nome)
	{
		// First throws InvalidOperationException when no such element exists, which fails the
		// test.
		return Elementos(pai, nome).First().Value;
	}
}
