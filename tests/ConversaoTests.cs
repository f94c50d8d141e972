/*
 * Checks the plugin's public conversions from city reply types to host types, using XML from a
 * real exchange: the saved reply to an RPS query and a cancellation reply fetched straight from
 * the service. The second test builds message replies by hand. It checks that codes, texts and
 * corrections survive conversion and that E178 yields lot Situacao 2.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using nfsetipos;
using plugins;
using proxy_webiss2_sinc;
using Xunit;
using cidade = nfse_webiss2_sinc_rtc;

// The public conversions of typed city replies, read with XmlSerializer, into the host's types.
public class ConversaoTests
{
	/// <summary>
	/// Concrete plugin class, on which the Converte methods below are called; sending and querying
	/// go through Ambiente.Plugin instead.
	/// </summary>
	private readonly plugin_webiss2_sinc_rtc plugin = new plugin_webiss2_sinc_rtc();

	/// <summary>
	/// Reads raw city XML into a generated city type, the input the Converte methods take.
	/// </summary>
	private static T Le<T>(string xml)
	{
		return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
	}

	[Fact]
	public void RespostasDaCidadeViramTiposDoHost()
	{
		string numero = Ambiente.Numeros(Ambiente.Envia(Ambiente.Lote("1001")))[0];
		string resposta = "";
		Ambiente.Plugin().BeltaroConsultarNfseRps(Ambiente.ConsultaRps("1001"), Ambiente.Url, Ambiente.Certificado, ref resposta);
		// The raw city reply saved under xmlprefeitura, named by CNPJ and NFS-e number, is the
		// input of the conversion.
		string xmlRps = File.ReadAllText(Path.Combine("xmlprefeitura", Ambiente.Cnpj + "." + numero + ".xml"));

		// Item is a choice field, so the converted reply is cast to the invoice type; a message
		// list there would fail the cast.
		tcInfNfse nfse = ((tcCompNfse)plugin.ConverteConsultarNfseRpsResposta(Le<cidade.ConsultarNfseRpsResposta>(xmlRps)).Item).Nfse.InfNfse;

		Assert.Equal(numero, nfse.Numero);
		Assert.Equal("1001", nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
		Assert.Equal(963.50m, nfse.ValoresNfse.ValorLiquidoNfse);

		// An invoice without the IBS/CBS group converts too.
		cidade.ConsultarNfseRpsResposta semIbsCbs = Le<cidade.ConsultarNfseRpsResposta>(xmlRps);
		((cidade.tcCompNfse)semIbsCbs.Item).Nfse.InfNfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.IBSCBS = null;
		Assert.Equal(numero, ((tcCompNfse)plugin.ConverteConsultarNfseRpsResposta(semIbsCbs).Item).Nfse.InfNfse.Numero);

		StringWriter pedido = new StringWriter();
		// The cancel request is converted to the city type, serialized and sent with a bare header
		// through the generated service proxy rather than through the plugin.
		new XmlSerializer(typeof(cidade.CancelarNfseEnvio)).Serialize(pedido, plugin.ConverteCancelarNfseEnvio(Ambiente.Cancelamento(numero)));
		string xmlCancelamento = new NfseWSService { Url = Ambiente.Url }.CancelarNfse("<cabecalho/>", pedido.ToString());

		tcConfirmacaoCancelamento confirmacao = ((RetCancelamento)plugin.ConverteCancelarNfseResposta(Le<cidade.CancelarNfseResposta>(xmlCancelamento)).Item).NfseCancelamento[0].Confirmacao;

		Assert.Equal(numero, confirmacao.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
		// Only the date is compared, since the confirmation time comes from the city's reply.
		Assert.Equal(DateTime.Today, confirmacao.DataHora.Date);
	}

	[Fact]
	public void E178DaSituacao2EAsMensagensPassamAdiante()
	{
		string xml = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E178</Codigo><Mensagem>Lote em processamento</Mensagem><Correcao>Consulte mais tarde</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";

		// The typed reply carries an empty message array, so the E178 code and its texts can only
		// come from the raw XML given as the second argument.
		nfsetipos.ConsultarLoteRpsResposta lote = plugin.ConverteConsultarLoteRpsResposta(new nfsetipos.ConsultarNfseRpsResposta { Item = new cidade.tcMensagemRetorno[0] }, xml);

		Assert.Equal(2, lote.Situacao);
		tcMensagemRetorno mensagem = ((ListaMensagemRetorno)lote.Item).MensagemRetorno[0];
		Assert.Equal(new[] { "E178", "Lote em processamento", "Consulte mais tarde" }, new[] { mensagem.Codigo, mensagem.Mensagem, mensagem.Correcao });

		cidade.ConsultarNfseFaixaResposta faixa = new cidade.ConsultarNfseFaixaResposta { Item = new cidade.ListaMensagemRetorno { MensagemRetorno = new[] { new cidade.tcMensagemRetorno { Codigo = "E90", Mensagem = "Nenhuma NFS-e", Correcao = "Confira a faixa" } } } };

		mensagem = ((ListaMensagemRetorno)plugin.ConverteConsultarNfseResposta(faixa).Item).MensagemRetorno[0];

		Assert.Equal(new[] { "E90", "Nenhuma NFS-e", "Confira a faixa" }, new[] { mensagem.Codigo, mensagem.Mensagem, mensagem.Correcao });
	}
}
