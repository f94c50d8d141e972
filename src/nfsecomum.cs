// What the host shares with its plug-ins: the plug-in interface and common replies and files.
using System.IO;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;

namespace nfsecomum
{
	// The operations the host calls on a plug-in.
	public interface IPluginSolucao
	{
		void Versao(ref string versao);
		void RetornaURLs(ref string producao, ref string homologacao);
		void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
		void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
		void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
	}

	public static class Rotinas
	{
		// An ABRASF reply with one E99 message naming the operation the plug-in does not offer.
		public static string OperacaoNaoImplementada(string operacao)
		{
			return "<ListaMensagemRetorno xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Operação não implementada: " + operacao + "</Mensagem><Correcao>Operação não disponível neste plugin</Correcao></MensagemRetorno></ListaMensagemRetorno>";
		}
	}

	public static class GravaXmlPrefeitura
	{
		// Writes the city's XML to xmlprefeitura/<CNPJ>.<numero>.xml under the current folder.
		public static void GravaXmlPrefeituraConsulta(string cnpj, string numeroNota, string xml)
		{
			Directory.CreateDirectory("xmlprefeitura");
			File.WriteAllText(Path.Combine("xmlprefeitura", cnpj + "." + numeroNota + ".xml"), xml);
		}
	}
}
