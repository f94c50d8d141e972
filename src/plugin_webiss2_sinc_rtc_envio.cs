// The send and cancel operations of the plug-in: the other part of the partial class.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using Funcoes;
using nfsecomum;
using nfsetipos;
using proxy_webiss2_sinc;

namespace plugins
{
	public partial class plugin_webiss2_sinc_rtc
	{
		/// <summary>
		/// Sends the lot to the city's synchronous reception. The city answers at once, so the
		/// reply carries no Protocolo: Situacao 4 with the invoices, or Situacao 3 with the
		/// city's messages. The city's XML is saved under the first invoice number, and only
		/// when this reply holds one.
		/// </summary>
		public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_webiss2_sinc_rtc BeltaroEnviarLoteRps " + VERSAO);

			if (!ValidaCampotpRetPisCofins(envio, ref resposta)) return;

			string cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
			string strReqPref = SerializaEnvio(ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio));
			string respPrefe = CriaServico(url, certificado).RecepcionarLoteRpsSincrono(CABECALHO, strReqPref);
			Log.WriteLine("RESPOSTA\r\n" + respPrefe);
			gsXmlPrefeitura = respPrefe;
			gsNumeroNota = "";

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(respPrefe);

				if (xmlDoc.GetElementsByTagName("CompNfse", "*").Count > 0)
				{
					resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" + FunGenericas.MontaCompNfse(respPrefe, cnpj, ref gsNumeroNota) + "</ListaNfse></EnviarLoteRpsResposta>";
				}
				else
				{
					string msgs = "";
					foreach (XmlNode item in xmlDoc.GetElementsByTagName("MensagemRetorno", "*"))
					{
						msgs += "<MensagemRetorno><Codigo>" + (item.ChildNodes.Item(0) != null ? item.ChildNodes.Item(0).InnerText : "") + "</Codigo><Mensagem>" + (item.ChildNodes.Item(1) != null ? item.ChildNodes.Item(1).InnerText : "") + "</Mensagem><Correcao>" + (item.ChildNodes.Item(2) != null ? item.ChildNodes.Item(2).InnerText : "") + "</Correcao></MensagemRetorno>";
					}
					resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>" + msgs + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
				}
			}
			catch (System.Exception ex)
			{
				Log.WriteLine("Nota com erro 2: catch: " + ex.Message);
				resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_webiss2_sinc_rtc</Mensagem><Correcao>" + ex.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
			}

			if (gsNumeroNota != "")
			{
				GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(cnpj, gsNumeroNota, gsXmlPrefeitura);
			}
		}

		public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
		{
			Log.WriteLine("plugin_webiss2_sinc_rtc BeltaroCancelarNfse " + VERSAO);

			string strReqPref = SerializaEnvio(ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio));
			string respPrefe = CriaServico(url, certificado).CancelarNfse(CABECALHO, strReqPref);
			Log.WriteLine("RESPOSTA\r\n" + respPrefe);

			resposta = ConverteCancelarNfseRespostaOrig(respPrefe, envio);
		}

		// The city's request XML, as XmlSerializer writes it in UTF-8.
		private static string SerializaEnvio<T>(T envioPref)
		{
			MemoryStream streamReqPref = new MemoryStream();
			new XmlSerializer(typeof(T)).Serialize(streamReqPref, envioPref);
			string strReqPref = System.Text.Encoding.UTF8.GetString(streamReqPref.ToArray());
			Log.WriteLine("ENVIO convertido\r\n" + strReqPref);
			return strReqPref;
		}

		// The city's service at "url"; the certificate goes along on https.
		private static NfseWSService CriaServico(string url, X509Certificate2 certificado)
		{
			NfseWSService nfseService = new NfseWSService();
			nfseService.Url = url;
			ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
			if (url.StartsWith("https"))
			{
				nfseService.ClientCertificates.Add(certificado);
			}
			return nfseService;
		}
	}
}
