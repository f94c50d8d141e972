/*
 * Sends lots through the plugin and checks the synchronous reply. EnvioTests covers a two-RPS lot
 * with an IBS/CBS group, invoice numbering, the reply file kept under xmlprefeitura and the
 * refusal of a resend. RegrasEnvioTests checks, RPS by RPS, which ISS and PIS/COFINS fields reach
 * the city, and that an empty tpRetPisCofins is rejected before any call. VersaoTests reads the
 * version and service URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using nfsecomum;
using nfsetipos;
using plugins;
using Xunit;

public class EnvioTests
{
	[Fact]
	public void LoteDeDoisRpsViraDuasNfseEReenvioERecusado()
	{
		BeltaroEnviarLoteRpsEnvio lote = Ambiente.Lote("101", "102");
		// Only the second RPS (102) gets the IBS/CBS group; its regular-taxation cClassTribReg is
		// looked for in the reply below.
		Ambiente.Rps(lote, 1).IBSCBS = new tcInfoIBSCBS
		{
			tpOper = "1", indDest = 1, indFinal = 1, cIndOp = "030101",
			dest = new tcInfoDest { Item = "33444555000100", ItemElementName = tcTipoDocumentoIdentificacao.CNPJ, xNome = "Destinatário Ltda",
				end = new tcEnderecoDest { Item = new tcEndNac { cMun = "3550308", CEP = "01001000" }, ItemElementName = tcEndChoice.endNac, xLgr = "Rua B", nro = "20", xBairro = "Centro" } },
			valores = new tcInfoValoresIBSCBS
			{
				gReeRepRes = new tcReeRepRes { documentos = new List<tcDocumento> { new tcDocumento { Item = new tcDocOutro { nDoc = "77", xDoc = "Recibo" }, ItemElementName = tcDocumentosChoiceType.docOutro,
					dtEmiDoc = DateTime.Today, dtCompDoc = DateTime.Today, tpReeRepRes = "Item99", xTpReeRepRes = "Taxa", vlrReeRepRes = 50m } } },
				trib = new tcInfoTributosIBSCBS { gIBSCBS = new tcInfoTributosSitClas { CST = "000", cClassTrib = "000001", gTribRegular = new tcTribRegular { CSTReg = "200", cClassTribReg = "200001" } } }
			}
		};

		IPluginSolucao plugin = Ambiente.Plugin();
		XElement resposta = Ambiente.Envia(lote, plugin);

		// A synchronous send answers with a lot query reply, not an EnviarLoteRpsResposta.
		Assert.Equal("ConsultarLoteRpsResposta", resposta.Name.LocalName);
		Assert.Equal("4", Ambiente.Texto(resposta, "Situacao"));
		string[] numeros = Ambiente.Numeros(resposta);
		Assert.Equal(2, numeros.Length);
		// Each number is the current year plus nine digits, such as 2026000000042 in 2026.
		Assert.All(numeros, n => Assert.Matches("^" + DateTime.Now.Year + "[0-9]{9}$", n));
		Assert.NotEqual(numeros[0], numeros[1]);
		Assert.Equal(new[] { "101", "102" }, Ambiente.Elementos(resposta, "IdentificacaoRps").Select(e => Ambiente.Texto(e, "Numero")));
		Assert.Equal("200001", Ambiente.Texto(resposta, "cClassTribReg"));

		// The file is named after the first invoice yet holds both numbers, so it keeps the whole
		// reply.
		string arquivo = Path.Combine("xmlprefeitura", Ambiente.Cnpj + "." + numeros[0] + ".xml");
		Assert.Equal(numeros, Ambiente.Numeros(XElement.Load(arquivo)));

		resposta = Ambiente.Envia(lote, plugin);

		// Situacao 3, with the duplicate named as number.series.type, 101.A.1.
		Assert.Equal("3", Ambiente.Texto(resposta, "Situacao"));
		Assert.Contains("RPS 101.A.1 já informado", Ambiente.Texto(resposta, "Mensagem"));
		Assert.Empty(Ambiente.Elementos(resposta, "CompNfse"));
		// The refused resend on the same instance leaves the saved invoices alone.
		Assert.Equal(numeros, Ambiente.Numeros(XElement.Load(arquivo)));
	}
}

public class RegrasEnvioTests
{
	// The declaration of each RPS as the city echoed it back, by RPS number.
	private static XElement Declaracao(XElement resposta, string numeroRps)
	{
		// Takes the first declaration whose Numero text matches and throws otherwise, so a dropped
		// RPS fails with its number in the message.
		foreach (XElement declaracao in Ambiente.Elementos(resposta, "InfDeclaracaoPrestacaoServico"))
			if (Ambiente.Texto(declaracao, "Numero") == numeroRps) return declaracao;
		throw new Exception("RPS " + numeroRps + " ausente da resposta");
	}

	[Fact]
	public void IssSoVaiParaOptanteComIssRetidoOuIncidenciaEmOutroMunicipio()
	{
		// 701 is a Simples Nacional provider with IssRetido 1; 702 has ExigibilidadeISS 3 and
		// incidence in 3304557; 703 keeps the defaults of Ambiente.Lote.
		BeltaroEnviarLoteRpsEnvio lote = Ambiente.Lote("701", "702", "703");
		Ambiente.Rps(lote, 1).OptanteSimplesNacional = 1;
		Ambiente.Rps(lote, 1).Servico.IssRetido = 1;
		Ambiente.Rps(lote, 2).Servico.ExigibilidadeISS = 3;
		Ambiente.Rps(lote, 2).Servico.MunicipioIncidencia = 3304557;

		XElement resposta = Ambiente.Envia(lote);

		// 701 loses both ISS fields, while 702 and 703 keep rate 2 and ISS 20, and 702 also gets
		// ResponsavelRetencao 1.
		Assert.Empty(Ambiente.Elementos(Declaracao(resposta, "701"), "Aliquota"));
		Assert.Empty(Ambiente.Elementos(Declaracao(resposta, "701"), "ValorIss"));
		Assert.Equal("2", Ambiente.Texto(Declaracao(resposta, "702"), "Aliquota"));
		Assert.Equal("1", Ambiente.Texto(Declaracao(resposta, "702"), "ResponsavelRetencao"));
		Assert.Equal("20", Ambiente.Texto(Declaracao(resposta, "702"), "ValorIss"));
		Assert.Equal("2", Ambiente.Texto(Declaracao(resposta, "703"), "Aliquota"));
		Assert.Equal("20", Ambiente.Texto(Declaracao(resposta, "703"), "ValorIss"));

		// In 5103403 a Simples Nacional provider's ISS left at zero is computed: 2% of 1000.00.
		lote = Ambiente.Lote("704");
		lote.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio = 5103403;
		Ambiente.Rps(lote, 0).OptanteSimplesNacional = 1;
		Ambiente.Rps(lote, 0).Servico.IssRetido = 1;
		Ambiente.Rps(lote, 0).Servico.Valores.ValorIss = 0m;

		// The computed value comes back as 20.00, where the ISS values above came as 20.
		Assert.Equal("20.00", Ambiente.Texto(Declaracao(Ambiente.Envia(lote), "704"), "ValorIss"));
	}

	[Fact]
	public void PisECofinsSoVaoComTpRetPisCofins1Ou3ETomadorComCnpj()
	{
		BeltaroEnviarLoteRpsEnvio lote = Ambiente.Lote("801", "802", "803");
		// 802 sets tpRetPisCofins 0, 803 sets 3 with an 11-digit CPF buyer, and 801 keeps the lot
		// defaults.
		Ambiente.Rps(lote, 1).Servico.tpRetPisCofins = "0";
		Ambiente.Rps(lote, 2).Servico.tpRetPisCofins = "3";
		Ambiente.Rps(lote, 2).Tomador.IdentificacaoTomador.CpfCnpj = Ambiente.CpfCnpj("12345678909");
		// 801's buyer has no address, which the conversion allows.
		Ambiente.Rps(lote, 0).Tomador.Endereco = null;

		XElement resposta = Ambiente.Envia(lote);

		Assert.Equal("6.50", Ambiente.Texto(Declaracao(resposta, "801"), "ValorPis"));
		Assert.Equal("30.00", Ambiente.Texto(Declaracao(resposta, "801"), "ValorCofins"));
		// 801 keeps its PIS and COFINS, while 802 and 803 lose both fields.
		foreach (string rps in new[] { "802", "803" })
		{
			Assert.Empty(Ambiente.Elementos(Declaracao(resposta, rps), "ValorPis"));
			Assert.Empty(Ambiente.Elementos(Declaracao(resposta, rps), "ValorCofins"));
		}
	}

	[Fact]
	public void TpRetPisCofinsVazioDaE99SemChamarACidade()
	{
		BeltaroEnviarLoteRpsEnvio lote = Ambiente.Lote("901");
		Ambiente.Rps(lote, 0).Servico.tpRetPisCofins = "";
		string resposta = "";

		// The reply is compared with the plugin's own error text, so it must come from the local
		// check and not from a service at this local address.
		Ambiente.Plugin().BeltaroEnviarLoteRpsSincrono(lote, "http://127.0.0.1:" + Ambiente.PortaLivre() + "/ws/nfse.asmx", Ambiente.Certificado, 1, 0, ref resposta);

		// The root is renamed as for any synchronous reply.
		Assert.Equal(plugin_webiss2_sinc_rtc.RetornoErrotpRetPisCofins().Replace("EnviarLoteRpsResposta", "ConsultarLoteRpsResposta"), resposta);
	}
}

public class VersaoTests
{
	[Fact]
	public void VersaoEUrlsDoServico()
	{
		string versao = "", producao = "", homologacao = "";
		Ambiente.Plugin().Versao(ref versao);
		Ambiente.Plugin().RetornaURLs(ref producao, ref homologacao);

		// Version 4 and the fixed homologation URL; production is checked only for its host suffix
		// and path.
		Assert.Equal("4", versao);
		Assert.Equal("https://homologacao.webiss.com.br/ws/nfse.asmx", homologacao);
		Assert.EndsWith(".webiss.com.br/ws/nfse.asmx", producao);
	}
}
