// The host program's types: the Beltaro*Envio request envelopes it hands to the plug-in and the
// ABRASF-like request and reply types inside them. Plain classes that XmlSerializer can read.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace nfsetipos
{
	/// <summary>
	/// This is the envelope that Program's Le&lt;T&gt; reads. Classes here carry no XmlRoot or
	/// namespace, so the root element is the class name and each child element is unqualified.
	/// </summary>
	public class BeltaroEnviarLoteRpsEnvio
	{
		public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
		/// <summary>
		/// With no XmlArray attribute, this is read from a &lt;ComplementoServicos&gt; wrapper
		/// holding one &lt;ComplementoServico&gt; for each entry.
		/// </summary>
		public ComplementoServico[] ComplementoServicos;
		public ComplementoLote ComplementoLote;
	}

	public class ComplementoServico
	{
		public tcDadosServico Servico;
	}

	public class ComplementoLote
	{
		public tcDadosPrestador DadosPrestador;
	}

	/// <summary>
	/// This type holds only Endereco, unlike the city class of the same name, which also has
	/// IdentificacaoPrestador; the two sit in different namespaces, so the names do not clash.
	/// </summary>
	public class tcDadosPrestador
	{
		public tcEndereco Endereco;
	}

	public class BeltaroConsultarLoteRpsEnvio
	{
		public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
		public string Ambiente;
		public string Credenciais;
	}

	public class BeltaroConsultarNfseRpsEnvio
	{
		public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
		public string Ambiente;
		public string Credenciais;
	}

	public class BeltaroConsultarNfseEnvio
	{
		public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
	}

	public class BeltaroCancelarNfseEnvio
	{
		public CancelarNfseEnvio CancelarNfseEnvio;
	}

	public class EnviarLoteRpsEnvio
	{
		public tcLoteRps LoteRps;
	}

	public class tcLoteRps
	{
		public string NumeroLote;
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
		public int QuantidadeRps;
		/// <summary>
		/// Reads &lt;ListaRps&gt;&lt;Rps&gt;…&lt;/Rps&gt;&lt;/ListaRps&gt;, which is the same shape
		/// the city's tcLoteRps writes.
		/// </summary>
		[XmlArrayItem("Rps")]
		public tcDeclaracaoPrestacaoServico[] ListaRps;
		/// <summary>
		/// Read from the Id attribute of LoteRps rather than from a child element.
		/// </summary>
		[XmlAttribute]
		public string Id;
	}

	public class ConsultarLoteRpsEnvio
	{
		public tcIdentificacaoPrestador Prestador;
		public string Protocolo;
	}

	public class ConsultarNfseRpsEnvio
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public tcIdentificacaoPrestador Prestador;
	}

	public class ConsultarNfseFaixaEnvio
	{
		public tcIdentificacaoPrestador Prestador;
		public ConsultarNfseFaixaEnvioFaixa Faixa;
		public string Pagina;
	}

	public class ConsultarNfseFaixaEnvioFaixa
	{
		public string NumeroNfseInicial;
		public string NumeroNfseFinal;
	}

	public class CancelarNfseEnvio
	{
		public tcPedidoCancelamento Pedido;
	}

	public class tcIdentificacaoPrestador
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	public class tcCpfCnpj
	{
		/// <summary>
		/// The same choice as the city's tcCpfCnpj: the element name, Cnpj or Cpf, sets
		/// ItemElementName on read.
		/// </summary>
		[XmlElement("Cnpj", typeof(string))]
		[XmlElement("Cpf", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		[XmlIgnore]
		public ItemChoiceType ItemElementName;
	}

	[XmlType(IncludeInSchema = false)]
	public enum ItemChoiceType
	{
		Cnpj,
		Cpf,
	}

	public class tcDeclaracaoPrestacaoServico
	{
		public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
	}

	public class tcInfDeclaracaoPrestacaoServico
	{
		public tcInfRps Rps;
		/// <summary>
		/// With no DataType, this is read and written as a full xs:dateTime, while the city's class
		/// writes Competencia as a date.
		/// </summary>
		public DateTime Competencia;
		public tcDadosServico Servico;
		public tcIdentificacaoPrestador Prestador;
		public tcDadosTomador Tomador;
		public tcDadosIntermediario Intermediario;
		/// <summary>
		/// The city's tcInfDeclaracaoPrestacaoServico has no field of this name.
		/// </summary>
		public string ConstrucaoCivil;
		public sbyte RegimeEspecialTributacao;
		/// <summary>
		/// The Specified pattern is the same as in the city's classes: XmlSerializer sets the flag
		/// when the element is read and writes the value only while the flag is true.
		/// </summary>
		[XmlIgnore]
		public bool RegimeEspecialTributacaoSpecified;
		public sbyte OptanteSimplesNacional;
		public sbyte IncentivoFiscal;
		/// <summary>
		/// The host's IBS/CBS group uses plain ints and strings where the city's classes use enums.
		/// </summary>
		public tcInfoIBSCBS IBSCBS;
	}

	public class tcInfRps
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public DateTime DataEmissao;
		public sbyte Status;
		public tcIdentificacaoRps RpsSubstituido;
		[XmlAttribute]
		public string Id;
	}

	public class tcIdentificacaoRps
	{
		public string Numero;
		public string Serie;
		public sbyte Tipo;
	}

	public class tcDadosServico
	{
		public tcValoresDeclaracaoServico Valores;
		public sbyte IssRetido;
		public sbyte ResponsavelRetencao;
		[XmlIgnore]
		public bool ResponsavelRetencaoSpecified;
		public string ItemListaServico;
		public int CodigoCnae;
		[XmlIgnore]
		public bool CodigoCnaeSpecified;
		public string CodigoTributacaoMunicipio;
		public string CodigoNbs;
		public string Discriminacao;
		public int CodigoMunicipio;
		/// <summary>
		/// The city's tcDadosServico has no CodigoPais, NumeroProcesso or tpRetPisCofins.
		/// </summary>
		public string CodigoPais;
		public sbyte ExigibilidadeISS;
		public int MunicipioIncidencia;
		[XmlIgnore]
		public bool MunicipioIncidenciaSpecified;
		public string NumeroProcesso;
		public string tpRetPisCofins;
	}

	public class tcValoresDeclaracaoServico
	{
		public decimal ValorServicos;
		public decimal ValorDeducoes;
		[XmlIgnore]
		public bool ValorDeducoesSpecified;
		public decimal ValorPis;
		[XmlIgnore]
		public bool ValorPisSpecified;
		public decimal ValorCofins;
		[XmlIgnore]
		public bool ValorCofinsSpecified;
		public decimal ValorInss;
		[XmlIgnore]
		public bool ValorInssSpecified;
		public decimal ValorIr;
		[XmlIgnore]
		public bool ValorIrSpecified;
		public decimal ValorCsll;
		[XmlIgnore]
		public bool ValorCsllSpecified;
		public decimal OutrasRetencoes;
		[XmlIgnore]
		public bool OutrasRetencoesSpecified;
		public decimal ValorIss;
		[XmlIgnore]
		public bool ValorIssSpecified;
		public decimal Aliquota;
		[XmlIgnore]
		public bool AliquotaSpecified;
		public decimal DescontoIncondicionado;
		[XmlIgnore]
		public bool DescontoIncondicionadoSpecified;
		public decimal DescontoCondicionado;
		[XmlIgnore]
		public bool DescontoCondicionadoSpecified;
	}

	public class tcDadosTomador
	{
		public tcIdentificacaoTomador IdentificacaoTomador;
		public string RazaoSocial;
		public tcEndereco Endereco;
		public tcContato Contato;
	}

	public class tcIdentificacaoTomador
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	public class tcEndereco
	{
		public string Endereco;
		public string Numero;
		public string Complemento;
		public string Bairro;
		public int CodigoMunicipio;
		[XmlIgnore]
		public bool CodigoMunicipioSpecified;
		public string Uf;
		/// <summary>
		/// Unlike the city's text CodigoPais, this is an int that is written only when
		/// CodigoPaisSpecified is true.
		/// </summary>
		public int CodigoPais;
		[XmlIgnore]
		public bool CodigoPaisSpecified;
		public string Cep;
	}

	public class tcContato
	{
		public string Telefone;
		public string Email;
	}

	public class tcDadosIntermediario
	{
		public tcIdentificacaoIntermediario IdentificacaoIntermediario;
		public string RazaoSocial;
	}

	public class tcIdentificacaoIntermediario
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	public class tcInfoIBSCBS
	{
		/// <summary>
		/// The int is always written, as 0 by default; the city's TSRTCIndFinal lists only 0 and 1.
		/// </summary>
		public int indFinal;
		public string cIndOp;
		/// <summary>
		/// Text here, while the city's TSRTCTpOper lists only 1 to 5.
		/// </summary>
		public string tpOper;
		public tcRefNFSe gRefNFSe;
		public string tpEnteGov;
		/// <summary>
		/// The int is always written, as 0 by default; the city's TSRTCIndDest lists only 0 and 1.
		/// </summary>
		public int indDest;
		public tcInfoDest dest;
		public tcInfoImovel imovel;
		public tcInfoValoresIBSCBS valores;
	}

	public class tcRefNFSe
	{
		/// <summary>
		/// XmlElement on a list gives repeated refNFSe elements inside gRefNFSe, which is the same
		/// XML shape as the city's string array with XmlArrayItem.
		/// </summary>
		[XmlElement("refNFSe")]
		public List<string> refNFSe;
	}

	public class tcInfoDest
	{
		/// <summary>
		/// A four-way choice: the element name found on read, such as NIF, is stored in
		/// ItemElementName.
		/// </summary>
		[XmlElement("CNPJ", typeof(string))]
		[XmlElement("CPF", typeof(string))]
		[XmlElement("NIF", typeof(string))]
		[XmlElement("cNaoNIF", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		[XmlIgnore]
		public tcTipoDocumentoIdentificacao ItemElementName;
		public string xNome;
		public tcEnderecoDest end;
		public string fone;
		public string email;
	}

	[XmlType(IncludeInSchema = false)]
	public enum tcTipoDocumentoIdentificacao
	{
		CNPJ,
		CPF,
		NIF,
		cNaoNIF,
	}

	public class tcEnderecoDest
	{
		/// <summary>
		/// Choice with an identifier: reading endNac stores a tcEndNac and sets ItemElementName to
		/// endNac. On write, ItemElementName has to agree with the object in Item.
		/// </summary>
		[XmlElement("endNac", typeof(tcEndNac))]
		[XmlElement("endExt", typeof(tcEndExt))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore]
		public tcEndChoice ItemElementName;
		public string xLgr;
		public string nro;
		public string xCpl;
		public string xBairro;
	}

	/// <summary>
	/// The member names must match the endNac and endExt element names on tcEnderecoDest.Item.
	/// </summary>
	[XmlType(IncludeInSchema = false)]
	public enum tcEndChoice
	{
		endNac,
		endExt,
	}

	public class tcEndNac
	{
		public string cMun;
		public string CEP;
	}

	public class tcEndExt
	{
		public string cPais;
		public string cEndPost;
		public string xCidade;
		public string xEstProvReg;
	}

	public class tcInfoImovel
	{
		public string inscImobFisc;
		/// <summary>
		/// cCIB and end are separate fields here, where the city's TCRTCInfoImovel holds one choice
		/// Item for either.
		/// </summary>
		public string cCIB;
		public tcEnderecoObra end;
	}

	public class tcEnderecoObra
	{
		/// <summary>
		/// CEP and endExt are separate fields here, while the city's TCEnderObraEvento holds them
		/// as one choice Item.
		/// </summary>
		public string CEP;
		public tcEndExtSimples endExt;
		public string xLgr;
		public string nro;
		public string xCpl;
		public string xBairro;
	}

	public class tcEndExtSimples
	{
		public string cEndPost;
		public string xCidade;
		public string xEstProvReg;
	}

	public class tcInfoValoresIBSCBS
	{
		public tcReeRepRes gReeRepRes;
		public tcInfoTributosIBSCBS trib;
	}

	public class tcReeRepRes
	{
		/// <summary>
		/// Repeated documentos elements inside gReeRepRes, which is the same shape as the city's
		/// array with XmlArrayItem("documentos").
		/// </summary>
		[XmlElement("documentos")]
		public List<tcDocumento> documentos;
	}

	public class tcDocumento
	{
		/// <summary>
		/// The DFe choice is named documentoDFe here and dFeNacional in the city's TCRTCListaDoc.
		/// </summary>
		[XmlElement("documentoDFe", typeof(tcDFeNacional))]
		[XmlElement("docFiscalOutro", typeof(tcDocFiscalOutro))]
		[XmlElement("docOutro", typeof(tcDocOutro))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore]
		public tcDocumentosChoiceType ItemElementName;
		public tcFornecedor fornec;
		public DateTime dtEmiDoc;
		public DateTime dtCompDoc;
		/// <summary>
		/// Text here, while the city's TSRTCTpReeRepRes lists only 01, 02, 03, 04 and 99.
		/// </summary>
		public string tpReeRepRes;
		public string xTpReeRepRes;
		/// <summary>
		/// A decimal here, written in invariant form, so 250.75m becomes 250.75; the city's class
		/// holds this value as text.
		/// </summary>
		public decimal vlrReeRepRes;
	}

	[XmlType(IncludeInSchema = false)]
	public enum tcDocumentosChoiceType
	{
		documentoDFe,
		docFiscalOutro,
		docOutro,
	}

	public class tcDFeNacional
	{
		public string tipoChaveDFe;
		public string xTipoChaveDFe;
		public string chaveDFe;
	}

	public class tcDocFiscalOutro
	{
		public string cMunDocFiscal;
		public string nDocFiscal;
		public string xDocFiscal;
	}

	public class tcDocOutro
	{
		public string nDoc;
		public string xDoc;
	}

	public class tcFornecedor
	{
		[XmlElement("CNPJ", typeof(string))]
		[XmlElement("CPF", typeof(string))]
		[XmlElement("NIF", typeof(string))]
		[XmlElement("cNaoNIF", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		[XmlIgnore]
		public tcTipoDocumentoIdentificacao ItemElementName;
		public string xNome;
	}

	public class tcInfoTributosIBSCBS
	{
		public tcInfoTributosSitClas gIBSCBS;
	}

	public class tcInfoTributosSitClas
	{
		public string CST;
		public string cClassTrib;
		public string cCredPres;
		public tcTribRegular gTribRegular;
		public tcDif gDif;
	}

	public class tcTribRegular
	{
		public string CSTReg;
		public string cClassTribReg;
	}

	public class tcDif
	{
		/// <summary>
		/// Decimals here, while the city's TCRTCInfoTributosDif holds these as strings.
		/// </summary>
		public decimal pDifUF;
		public decimal pDifMun;
		public decimal pDifCBS;
	}

	public class ListaMensagemRetornoLote
	{
		[XmlElement("MensagemRetorno")]
		public tcMensagemRetornoLote[] MensagemRetorno;
	}

	public class tcMensagemRetornoLote
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public string Codigo;
		public string Mensagem;
	}

	public class ListaMensagemRetorno
	{
		[XmlElement("MensagemRetorno")]
		public tcMensagemRetorno[] MensagemRetorno;
	}

	public class tcMensagemRetorno
	{
		public string Codigo;
		public string Mensagem;
		public string Correcao;
	}

	public class ConsultarLoteRpsResposta
	{
		/// <summary>
		/// The sbyte has no flag and is always written.
		/// </summary>
		public sbyte Situacao;
		public object Item;
	}

	public class ConsultarNfseRpsResposta
	{
		public object Item;
	}

	public class ConsultarNfseFaixaResposta
	{
		public object Item;
	}

	public class CancelarNfseResposta
	{
		public object Item;
	}

	public class ConsultarLoteRpsRespostaListaNfse
	{
		[XmlElement("CompNfse")]
		public tcCompNfse[] CompNfse;
	}

	public class ConsultarNfseFaixaRespostaListaNfse
	{
		[XmlElement("CompNfse")]
		public tcCompNfse[] CompNfse;
	}

	public class tcCompNfse
	{
		public tcNfse Nfse;
	}

	public class tcNfse
	{
		public tcInfNfse InfNfse;
		/// <summary>
		/// Read from the versao attribute of Nfse.
		/// </summary>
		[XmlAttribute]
		public string versao;
	}

	public class tcInfNfse
	{
		public string Numero;
		public string CodigoVerificacao;
		public DateTime DataEmissao;
		public string NfseSubstituida;
		public string OutrasInformacoes;
		public tcValoresNfse ValoresNfse;
		/// <summary>
		/// Written only when ValorCreditoSpecified is true.
		/// </summary>
		public decimal ValorCredito;
		[XmlIgnore]
		public bool ValorCreditoSpecified;
		public tcEndereco EnderecoPrestadorServico;
		public tcIdentificacaoOrgaoGerador OrgaoGerador;
		public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
		[XmlAttribute]
		public string Id;
	}

	public class tcValoresNfse
	{
		public decimal BaseCalculo;
		[XmlIgnore]
		public bool BaseCalculoSpecified;
		public decimal Aliquota;
		[XmlIgnore]
		public bool AliquotaSpecified;
		public decimal ValorIss;
		[XmlIgnore]
		public bool ValorIssSpecified;
		/// <summary>
		/// ValorLiquidoNfse has no flag and is always written; the three values above it need their
		/// flags.
		/// </summary>
		public decimal ValorLiquidoNfse;
	}

	public class tcIdentificacaoOrgaoGerador
	{
		public int CodigoMunicipio;
		public string Uf;
	}

	public class tcPedidoCancelamento
	{
		public tcInfPedidoCancelamento InfPedidoCancelamento;
	}

	public class tcInfPedidoCancelamento
	{
		public tcIdentificacaoNfse IdentificacaoNfse;
		public sbyte CodigoCancelamento;
		[XmlIgnore]
		public bool CodigoCancelamentoSpecified;
		[XmlAttribute]
		public string Id;
	}

	public class tcIdentificacaoNfse
	{
		public string Numero;
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
		public int CodigoMunicipio;
	}

	public class RetCancelamento
	{
		/// <summary>
		/// Repeated NfseCancelamento elements with no wrapper; none gives a null array.
		/// </summary>
		[XmlElement("NfseCancelamento")]
		public tcCancelamentoNfse[] NfseCancelamento;
	}

	public class tcCancelamentoNfse
	{
		public tcConfirmacaoCancelamento Confirmacao;
		/// <summary>
		/// Read from the versao attribute of NfseCancelamento.
		/// </summary>
		[XmlAttribute]
		public string versao;
	}

	public class tcConfirmacaoCancelamento
	{
		public tcPedidoCancelamento Pedido;
		/// <summary>
		/// A full xs:dateTime.
		/// </summary>
		public DateTime DataHora;
	}
}
