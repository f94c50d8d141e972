using System;
using System.IO;
using System.Xml.Linq;
using nfsecomum;
using nfsetipos;
using plugins;
using Xunit;

// The live queries and the cancel, through the plug-in, the proxy and the city stand-in.
public class ConsultaCancelamentoTests
{
	private readonly IPluginSolucao plugin = Ambiente.Plugin();

	/// <summary>
	/// The protocol is passed as given; the test below uses an RPS key in the number.series.type
	/// form.
	/// </summary>
	private XElement ConsultaLote(string protocolo)
	{
		string resposta = "";
		plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Ambiente.Prestador(Ambiente.Cnpj), Protocolo = protocolo } }, Ambiente.Url, Ambiente.Certificado, ref resposta);
		return XElement.Parse(resposta);
	}

	private XElement Cancela(string numero)
	{
		string resposta = "";
		plugin.BeltaroCancelarNfse(new BeltaroCancelarNfseEnvio { CancelarNfseEnvio = Ambiente.Cancelamento(numero) }, Ambiente.Url, Ambiente.Certificado, ref resposta);
		return XElement.Parse(resposta);
	}

	[Fact]
	public void ConsultaLotePeloProtocoloDoRps()
	{
		string numero = Ambiente.Numeros(Ambiente.Envia(Ambiente.Lote("301")))[0];

		// 301.A.1 is the key of the RPS sent just above, so the reply must carry its invoice with
		// Situacao 4. 399.A.1 was never sent, so Situacao 3 must come back with a message naming
		// that key.
		XElement resposta = ConsultaLote("301.A.1");
		Assert.Equal("4", Ambiente.Texto(resposta, "Situacao"));
		Assert.Equal(new[] { numero }, Ambiente.Numeros(resposta));

		resposta = ConsultaLote("399.A.1");
		Assert.Equal("3", Ambiente.Texto(resposta, "Situacao"));
		Assert.Contains("399.A.1", Ambiente.Texto(resposta, "Mensagem"));
	}

	[Fact]
	public void ConsultaRpsDevolveANotaEGuardaOXmlDaPrefeitura()
	{
		string numero = Ambiente.Numeros(Ambiente.Envia(Ambiente.Lote("401")))[0];
		// The path is relative to the working directory. Deleting the file first makes the read
		// below prove that this query wrote it.
		string arquivo = Path.Combine("xmlprefeitura", Ambiente.Cnpj + "." + numero + ".xml");
		File.Delete(arquivo);
		string resposta = "";

		plugin.BeltaroConsultarNfseRps(Ambiente.ConsultaRps("401"), Ambiente.Url, Ambiente.Certificado, ref resposta);

		XElement xml = XElement.Parse(resposta);
		Assert.Equal("ConsultarNfseRpsResposta", xml.Name.LocalName);
		Assert.Equal(new[] { numero }, Ambiente.Numeros(xml));
		Assert.Equal("401", Ambiente.Texto(Ambiente.Elementos(xml, "IdentificacaoRps")[0], "Numero"));
		string guardado = File.ReadAllText(arquivo);
		XElement cidade = XElement.Parse(guardado);
		Assert.Equal("ConsultarNfseRpsResposta", cidade.Name.LocalName);
		Assert.Equal(new[] { numero }, Ambiente.Numeros(cidade));

		// A failed query on the same instance leaves the saved reply alone.
		plugin.BeltaroConsultarNfseRps(Ambiente.ConsultaRps("499"), Ambiente.Url, Ambiente.Certificado, ref resposta);
		Assert.Contains("ListaMensagemRetorno", resposta);
		Assert.Equal(guardado, File.ReadAllText(arquivo));
	}

	[Fact]
	public void ConsultaFaixaMontaAListaComAPrimeiraNota()
	{
		string[] numeros = Ambiente.Numeros(Ambiente.Envia(Ambiente.Lote("501", "502")));
		string resposta = "";
		// Saves the city's reply under the second invoice number, so the range query below can be
		// checked not to overwrite it.
		plugin.BeltaroConsultarNfseRps(Ambiente.ConsultaRps("502"), Ambiente.Url, Ambiente.Certificado, ref resposta);
		string guardado = File.ReadAllText(Path.Combine("xmlprefeitura", Ambiente.Cnpj + "." + numeros[1] + ".xml"));

		plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio { Prestador = Ambiente.Prestador(Ambiente.Cnpj), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = numeros[0], NumeroNfseFinal = numeros[1] }, Pagina = "1" } }, Ambiente.Url, Ambiente.Certificado, ref resposta);

		XElement xml = XElement.Parse(resposta);
		Assert.Equal("ConsultarNfseFaixaResposta", xml.Name.LocalName);
		Assert.Single(Ambiente.Elementos(xml, "ListaNfse"));
		// The range covers both invoices of the lot, yet the test expects a single ListaNfse
		// holding only the first number.
		Assert.Equal(new[] { numeros[0] }, Ambiente.Numeros(xml));
		Assert.Equal("501", Ambiente.Texto(Ambiente.Elementos(xml, "IdentificacaoRps")[0], "Numero"));
		// The range reply is not saved under the number the RPS query left on the instance.
		Assert.Equal(guardado, File.ReadAllText(Path.Combine("xmlprefeitura", Ambiente.Cnpj + "." + numeros[1] + ".xml")));
	}

	[Fact]
	public void CancelaANotaUmaVezSo()
	{
		string numero = Ambiente.Numeros(Ambiente.Envia(Ambiente.Lote("601")))[0];

		XElement resposta = Cancela(numero);
		// The first Numero inside RetCancelamento is the IdentificacaoNfse number from the echoed
		// request.
		Assert.Equal(numero, Ambiente.Texto(Ambiente.Elementos(resposta, "RetCancelamento")[0], "Numero"));

		resposta = Cancela(numero);
		Assert.Empty(Ambiente.Elementos(resposta, "RetCancelamento"));
		Assert.Contains("já cancelada", Ambiente.Texto(Ambiente.Elementos(resposta, "ListaMensagemRetorno")[0], "Mensagem"));
	}

	[Fact]
	public void NumeroDe15DigitosFicaComAnoENoveDigitosNoCancelamento()
	{
		string ano = DateTime.Now.Year.ToString();
		// The cases expect the first four digits and the last nine to be kept. A 13-digit number
		// stays as it is, and 2025 plus 00000000123 becomes 2025000000123. The third case keeps
		// the year and the nine digits 000, year, 12, so a year inside those digits is not
		// removed.
		Assert.Equal(ano + "000000123", plugin_webiss2_sinc_rtc.NumeroNotaPadraoNacionalCancelamento(ano + "000000123"));
		// An invoice of an earlier year keeps its year, and the year among the digits stays.
		Assert.Equal("2025000000123", plugin_webiss2_sinc_rtc.NumeroNotaPadraoNacionalCancelamento("202500000000123"));
		Assert.Equal(ano + "000" + ano + "12", plugin_webiss2_sinc_rtc.NumeroNotaPadraoNacionalCancelamento(ano + "00000" + ano + "12"));
	}
}
