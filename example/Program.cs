// The host's part and no more: reads the request file into the operation's Beltaro*Envio, loads
// the certificate, creates the plug-in as an IPluginSolucao, calls the operation and prints its reply.
// Use: mono example.exe <operation> [request.xml url certificate.pfx password]
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using plugins;

/// <summary>
/// Runs one plug-in operation for each run of the program; it returns 0 after printing the reply
/// and 1 after printing the usage line.
/// </summary>
public static class Program
{
	/// <summary>
	/// Reads the whole file as T. The nfsetipos envelopes have no XmlRoot, so the root element must
	/// carry the class name with no namespace, for example &lt;BeltaroConsultarNfseEnvio&gt;. A
	/// read or format error is not caught here and ends Main.
	/// </summary>
	private static T Le<T>(string arquivo)
	{
		using (StreamReader leitor = new StreamReader(arquivo))
			return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
	}

	public static int Main(string[] args)
	{
		IPluginSolucao plugin = new plugin_webiss2_sinc_rtc();
		string operacao = args.Length > 0 ? args[0] : "";
		string resposta = "";

		// Versao and RetornaURLs need no request, URL or certificate, so they are tried before the
		// argument count is checked.
		if (operacao == "Versao") plugin.Versao(ref resposta);
		else if (operacao == "RetornaURLs")
		{
			string homologacao = "";
			plugin.RetornaURLs(ref resposta, ref homologacao);
			// The reply is the production URL, then the homologation URL on the next line.
			resposta += Environment.NewLine + homologacao;
		}
		else if (args.Length == 5)
		{
			string url = args[2];
			// Loads the PFX with its password; a wrong password or an unreadable file throws here,
			// before any plug-in call.
			X509Certificate2 certificado = new X509Certificate2(args[3], args[4]);
			// The 3 and the 5 fill the interface's tentativas and intervalo parameters.
			if (operacao == "EnviarLoteRpsSincrono") plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, certificado, 3, 5, ref resposta);
			else if (operacao == "ConsultarLoteRps") plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), url, certificado, ref resposta);
			else if (operacao == "ConsultarNfseRps") plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), url, certificado, ref resposta);
			else if (operacao == "ConsultarNfse") plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), url, certificado, ref resposta);
			else if (operacao == "CancelarNfse") plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), url, certificado, ref resposta);
			else operacao = "";
		}
		else operacao = "";

		// Empty here means one of three things: no operation was named, the name was unknown, or a
		// request operation came without exactly four more arguments.
		if (operacao == "")
		{
			Console.Error.WriteLine("uso: example.exe Versao | RetornaURLs | <EnviarLoteRpsSincrono|ConsultarLoteRps|ConsultarNfseRps|ConsultarNfse|CancelarNfse> pedido.xml url certificado.pfx senha");
			return 1;
		}
		Console.WriteLine(resposta);
		return 0;
	}
}
