// Classes for the city's schema (ABRASF 2.02 with the IBS/CBS group), in the form xsd.exe gives,
// holding only the members the plug-in uses.
using System;
using System.Xml.Serialization;

namespace nfse_webiss2_sinc_rtc
{
	/// <summary>
	/// Root of the synchronous batch request. Like each XmlRoot type in this namespace, its root
	/// element takes the class name in the ABRASF namespace.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class EnviarLoteRpsSincronoEnvio
	{
		/// <summary>
		/// XmlSerializer leaves out a null reference member that is not IsNullable, so a null
		/// LoteRps writes an empty root.
		/// </summary>
		public tcLoteRps LoteRps;
	}

	/// <summary>
	/// XmlSerializer writes elements in field declaration order, so moving a field in any of these
	/// classes changes the element sequence that the city's schema checks.
	/// </summary>
	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcLoteRps
	{
		/// <summary>
		/// The DataType is a nonNegativeInteger, but the value is held as text rather than as a
		/// number type.
		/// </summary>
		[XmlElement(DataType = "nonNegativeInteger")]
		public string NumeroLote;
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
		/// <summary>
		/// The int has no Specified flag, so it is always written, as 0 when unset; nothing in this
		/// class ties it to the length of ListaRps.
		/// </summary>
		public int QuantidadeRps;
		/// <summary>
		/// Writes a &lt;ListaRps&gt; wrapper with one &lt;Rps&gt; for each entry; a null array
		/// drops the whole ListaRps element.
		/// </summary>
		[XmlArrayItem("Rps", IsNullable = false)]
		public tcDeclaracaoPrestacaoServico[] ListaRps;
		/// <summary>
		/// Written as the Id attribute of the LoteRps element rather than as a child element; null
		/// leaves the attribute out.
		/// </summary>
		[XmlAttribute(DataType = "ID")]
		public string Id;
		[XmlAttribute]
		public string versao;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcCpfCnpj
	{
		/// <summary>
		/// The two XmlElement attributes together with XmlChoiceIdentifier make Item a single
		/// element whose name comes from ItemElementName. With Item "123" and ItemElementName Cpf,
		/// the output is &lt;Cpf&gt;123&lt;/Cpf&gt;. On read, the element name that is found sets
		/// ItemElementName.
		/// </summary>
		[XmlElement("Cnpj", typeof(string))]
		[XmlElement("Cpf", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		/// <summary>
		/// If it is never set, it keeps the first enum value, Cnpj.
		/// </summary>
		[XmlIgnore]
		public ItemChoiceType ItemElementName;
	}

	/// <summary>
	/// The member names must match the element names given on tcCpfCnpj.Item, because XmlSerializer
	/// pairs them by name. IncludeInSchema false keeps the enum out of generated schemas.
	/// </summary>
	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
	public enum ItemChoiceType
	{
		Cnpj,
		Cpf,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcDeclaracaoPrestacaoServico
	{
		public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcInfDeclaracaoPrestacaoServico
	{
		public tcInfRps Rps;
		/// <summary>
		/// DataType date writes only the date part, as yyyy-MM-dd; an unset DateTime is written as
		/// 0001-01-01.
		/// </summary>
		[XmlElement(DataType = "date")]
		public DateTime Competencia;
		public tcDadosServico Servico;
		public tcIdentificacaoPrestador Prestador;
		public tcDadosTomador Tomador;
		public tcDadosIntermediario Intermediario;
		/// <summary>
		/// Written only when RegimeEspecialTributacaoSpecified is true, and reading sets that flag
		/// when the element is present; each XxxSpecified field in these classes works the same way
		/// for the value just above it.
		/// </summary>
		public sbyte RegimeEspecialTributacao;
		[XmlIgnore]
		public bool RegimeEspecialTributacaoSpecified;
		/// <summary>
		/// OptanteSimplesNacional and IncentivoFiscal have no flag, so they are always written, as
		/// 0 when unset.
		/// </summary>
		public sbyte OptanteSimplesNacional;
		public sbyte IncentivoFiscal;
		/// <summary>
		/// A null IBSCBS leaves out the whole IBS/CBS group.
		/// </summary>
		public TCRTCInfoIBSCBS IBSCBS;
		[XmlAttribute(DataType = "ID")]
		public string Id;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcInfRps
	{
		public tcIdentificacaoRps IdentificacaoRps;
		[XmlElement(DataType = "date")]
		public DateTime DataEmissao;
		/// <summary>
		/// Status has no flag and is always written.
		/// </summary>
		public sbyte Status;
		/// <summary>
		/// Written only when it is non-null.
		/// </summary>
		public tcIdentificacaoRps RpsSubstituido;
		[XmlAttribute(DataType = "ID")]
		public string Id;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcIdentificacaoRps
	{
		[XmlElement(DataType = "nonNegativeInteger")]
		public string Numero;
		public string Serie;
		/// <summary>
		/// Tipo has no flag and is always written, as 0 when unset.
		/// </summary>
		public sbyte Tipo;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcIdentificacaoPrestador
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcDadosServico
	{
		public tcValoresDeclaracaoServico Valores;
		public sbyte IssRetido;
		public sbyte ResponsavelRetencao;
		[XmlIgnore]
		public bool ResponsavelRetencaoSpecified;
		public string ItemListaServico;
		/// <summary>
		/// Written as a plain integer, so a code held as 0123 cannot keep its leading zero and is
		/// written as 123.
		/// </summary>
		public int CodigoCnae;
		[XmlIgnore]
		public bool CodigoCnaeSpecified;
		public string CodigoTributacaoMunicipio;
		public string CodigoNbs;
		public string Discriminacao;
		/// <summary>
		/// CodigoMunicipio and ExigibilidadeISS have no flag and are always written.
		/// </summary>
		public int CodigoMunicipio;
		public sbyte ExigibilidadeISS;
		public int MunicipioIncidencia;
		[XmlIgnore]
		public bool MunicipioIncidenciaSpecified;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcValoresDeclaracaoServico
	{
		/// <summary>
		/// Decimals are written in invariant form with their stored scale: 1500.5m is written as
		/// 1500.5, and 5.00m as 5.00.
		/// </summary>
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

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcDadosTomador
	{
		public tcIdentificacaoTomador IdentificacaoTomador;
		public string RazaoSocial;
		public tcEndereco Endereco;
		public tcContato Contato;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcIdentificacaoTomador
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcEndereco
	{
		public string Endereco;
		public string Numero;
		public string Complemento;
		public string Bairro;
		/// <summary>
		/// Written only when CodigoMunicipioSpecified is true.
		/// </summary>
		public int CodigoMunicipio;
		[XmlIgnore]
		public bool CodigoMunicipioSpecified;
		public string Uf;
		/// <summary>
		/// This is text here, while the host's tcEndereco.CodigoPais is an int with its own
		/// Specified flag.
		/// </summary>
		public string CodigoPais;
		public string Cep;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcContato
	{
		public string Telefone;
		public string Email;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcDadosIntermediario
	{
		public tcIdentificacaoIntermediario IdentificacaoIntermediario;
		public string RazaoSocial;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcIdentificacaoIntermediario
	{
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoIBSCBS
	{
		/// <summary>
		/// The enum has a single member and this field has no flag, so every serialized group
		/// carries &lt;finNFSe&gt;0&lt;/finNFSe&gt;.
		/// </summary>
		public TSRTCFinNFSe finNFSe;
		/// <summary>
		/// There is no flag, so the default Item0 is written as 0 when nothing is set.
		/// </summary>
		public TSRTCIndFinal indFinal;
		public string cIndOp;
		/// <summary>
		/// Written only when tpOperSpecified is true; the enum lists the values 1 to 5.
		/// </summary>
		public TSRTCTpOper tpOper;
		[XmlIgnore]
		public bool tpOperSpecified;
		/// <summary>
		/// Writes &lt;gRefNFSe&gt;&lt;refNFSe&gt;…&lt;/refNFSe&gt;…&lt;/gRefNFSe&gt;; a null array
		/// leaves out gRefNFSe.
		/// </summary>
		[XmlArrayItem("refNFSe", IsNullable = false)]
		public string[] gRefNFSe;
		public TSRTCTpEnteGov tpEnteGov;
		[XmlIgnore]
		public bool tpEnteGovSpecified;
		/// <summary>
		/// There is no flag, so it is always written, as 0 by default.
		/// </summary>
		public TSRTCIndDest indDest;
		public TCRTCInfoDest dest;
		public TCRTCInfoImovel imovel;
		public TCRTCInfoValoresIBSCBS valores;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCFinNFSe
	{
		/// <summary>
		/// XmlEnum sets the text for each member, so Item0 is read and written as 0, and reading a
		/// text that no member lists throws.
		/// </summary>
		[XmlEnum("0")]
		Item0,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCIndFinal
	{
		[XmlEnum("0")]
		Item0,
		[XmlEnum("1")]
		Item1,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCTpOper
	{
		[XmlEnum("1")]
		Item1,
		[XmlEnum("2")]
		Item2,
		[XmlEnum("3")]
		Item3,
		[XmlEnum("4")]
		Item4,
		[XmlEnum("5")]
		Item5,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCTpEnteGov
	{
		[XmlEnum("1")]
		Item1,
		[XmlEnum("2")]
		Item2,
		[XmlEnum("3")]
		Item3,
		[XmlEnum("4")]
		Item4,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCIndDest
	{
		[XmlEnum("0")]
		Item0,
		[XmlEnum("1")]
		Item1,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoDest
	{
		/// <summary>
		/// A four-way choice: ItemElementName picks which of CNPJ, CPF, NIF or cNaoNIF is used as
		/// the element name for Item.
		/// </summary>
		[XmlElement("CNPJ", typeof(string))]
		[XmlElement("CPF", typeof(string))]
		[XmlElement("NIF", typeof(string))]
		[XmlElement("cNaoNIF", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		[XmlIgnore]
		public ItemChoiceType1 ItemElementName;
		public string xNome;
		public TCEndereco end;
		public string fone;
		public string email;
	}

	/// <summary>
	/// The member names match the four element names on TCRTCInfoDest.Item, which the choice
	/// identifier requires.
	/// </summary>
	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
	public enum ItemChoiceType1
	{
		CNPJ,
		CPF,
		NIF,
		cNaoNIF,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCEndereco
	{
		/// <summary>
		/// The choice is made by runtime type, with no identifier: a TCEnderNac in Item writes
		/// endNac, and a TCEnderExt writes endExt. It is written before xLgr because of the
		/// declaration order.
		/// </summary>
		[XmlElement("endExt", typeof(TCEnderExt))]
		[XmlElement("endNac", typeof(TCEnderNac))]
		public object Item;
		public string xLgr;
		public string nro;
		public string xCpl;
		public string xBairro;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCEnderNac
	{
		public string cMun;
		public string CEP;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCEnderExt
	{
		public string cPais;
		public string cEndPost;
		public string xCidade;
		public string xEstProvReg;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoImovel
	{
		public string inscImobFisc;
		/// <summary>
		/// A string in Item writes cCIB, and a TCEnderObraEvento writes end.
		/// </summary>
		[XmlElement("cCIB", typeof(string))]
		[XmlElement("end", typeof(TCEnderObraEvento))]
		public object Item;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCEnderObraEvento
	{
		/// <summary>
		/// A string in Item writes CEP, and a TCEnderExtSimples writes endExt.
		/// </summary>
		[XmlElement("CEP", typeof(string))]
		[XmlElement("endExt", typeof(TCEnderExtSimples))]
		public object Item;
		public string xLgr;
		public string nro;
		public string xCpl;
		public string xBairro;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCEnderExtSimples
	{
		public string cEndPost;
		public string xCidade;
		public string xEstProvReg;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoValoresIBSCBS
	{
		/// <summary>
		/// Writes a gReeRepRes wrapper with one documentos element for each entry.
		/// </summary>
		[XmlArrayItem("documentos", IsNullable = false)]
		public TCRTCListaDoc[] gReeRepRes;
		public TCRTCInfoTributosIBSCBS trib;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCListaDoc
	{
		/// <summary>
		/// The runtime type picks the element: TCRTCListaDocDFe gives dFeNacional,
		/// TCRTCListaDocFiscalOutro gives docFiscalOutro, and TCRTCListaDocOutro gives docOutro.
		/// </summary>
		[XmlElement("dFeNacional", typeof(TCRTCListaDocDFe))]
		[XmlElement("docFiscalOutro", typeof(TCRTCListaDocFiscalOutro))]
		[XmlElement("docOutro", typeof(TCRTCListaDocOutro))]
		public object Item;
		public TCRTCListaDocFornec fornec;
		[XmlElement(DataType = "date")]
		public DateTime dtEmiDoc;
		[XmlElement(DataType = "date")]
		public DateTime dtCompDoc;
		/// <summary>
		/// There is no flag, so the default Item01 is written as 01 when unset.
		/// </summary>
		public TSRTCTpReeRepRes tpReeRepRes;
		public string xTpReeRepRes;
		/// <summary>
		/// The value is text here, while the host's tcDocumento.vlrReeRepRes is a decimal.
		/// </summary>
		public string vlrReeRepRes;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCListaDocDFe
	{
		public TSRTCTipoChaveDFe tipoChaveDFe;
		public string xTipoChaveDFe;
		public string chaveDFe;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCTipoChaveDFe
	{
		[XmlEnum("1")]
		Item1,
		[XmlEnum("2")]
		Item2,
		[XmlEnum("3")]
		Item3,
		[XmlEnum("9")]
		Item9,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCListaDocFiscalOutro
	{
		public string cMunDocFiscal;
		public string nDocFiscal;
		public string xDocFiscal;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCListaDocOutro
	{
		public string nDoc;
		public string xDoc;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCListaDocFornec
	{
		[XmlElement("CNPJ", typeof(string))]
		[XmlElement("CPF", typeof(string))]
		[XmlElement("NIF", typeof(string))]
		[XmlElement("cNaoNIF", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public string Item;
		[XmlIgnore]
		public ItemChoiceType2 ItemElementName;
		public string xNome;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
	public enum ItemChoiceType2
	{
		CNPJ,
		CPF,
		NIF,
		cNaoNIF,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public enum TSRTCTpReeRepRes
	{
		/// <summary>
		/// The enum texts are two digits, so the leading zero in 01 is part of the value.
		/// </summary>
		[XmlEnum("01")]
		Item01,
		[XmlEnum("02")]
		Item02,
		[XmlEnum("03")]
		Item03,
		[XmlEnum("04")]
		Item04,
		[XmlEnum("99")]
		Item99,
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoTributosIBSCBS
	{
		public TCRTCInfoTributosSitClas gIBSCBS;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoTributosSitClas
	{
		/// <summary>
		/// CST and the two class codes are plain strings, written exactly as they are held.
		/// </summary>
		public string CST;
		public string cClassTrib;
		public string cCredPres;
		public TCRTCInfoTributosTribRegular gTribRegular;
		public TCRTCInfoTributosDif gDif;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoTributosTribRegular
	{
		public string CSTReg;
		public string cClassTribReg;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class TCRTCInfoTributosDif
	{
		/// <summary>
		/// The percentages are text here, while the host's tcDif holds them as decimals.
		/// </summary>
		public string pDifUF;
		public string pDifMun;
		public string pDifCBS;
	}

	/// <summary>
	/// Root of the query by RPS, carrying only the RPS identification and the provider.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class ConsultarNfseRpsEnvio
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public tcIdentificacaoPrestador Prestador;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class ConsultarNfseFaixaEnvio
	{
		/// <summary>
		/// Root of the query by a range of invoice numbers; Pagina selects the page of a longer
		/// result.
		/// </summary>
		public tcIdentificacaoPrestador Prestador;
		public ConsultarNfseFaixaEnvioFaixa Faixa;
		[XmlElement(DataType = "nonNegativeInteger")]
		public string Pagina;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarNfseFaixaEnvioFaixa
	{
		[XmlElement(DataType = "nonNegativeInteger")]
		public string NumeroNfseInicial;
		[XmlElement(DataType = "nonNegativeInteger")]
		public string NumeroNfseFinal;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class ListaMensagemRetornoLote
	{
		/// <summary>
		/// XmlElement on an array writes repeated MensagemRetorno elements with no wrapper; when
		/// there are none, the array stays null rather than empty.
		/// </summary>
		[XmlElement("MensagemRetorno")]
		public tcMensagemRetornoLote[] MensagemRetorno;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcMensagemRetornoLote
	{
		public tcIdentificacaoRps IdentificacaoRps;
		public string Codigo;
		public string Mensagem;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class ListaMensagemRetorno
	{
		[XmlElement("MensagemRetorno")]
		public tcMensagemRetorno[] MensagemRetorno;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcMensagemRetorno
	{
		public string Codigo;
		public string Mensagem;
		public string Correcao;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarLoteRpsRespostaListaNfse
	{
		[XmlElement("CompNfse")]
		public tcCompNfse[] CompNfse;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class ConsultarNfseFaixaRespostaListaNfse
	{
		[XmlElement("CompNfse")]
		public tcCompNfse[] CompNfse;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcCompNfse
	{
		public tcNfse Nfse;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcNfse
	{
		public tcInfNfse InfNfse;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcInfNfse
	{
		[XmlElement(DataType = "nonNegativeInteger")]
		public string Numero;
		public string CodigoVerificacao;
		/// <summary>
		/// With no DataType, this is a full xs:dateTime, unlike the date-only fields of the RPS.
		/// </summary>
		public DateTime DataEmissao;
		public tcValoresNfse ValoresNfse;
		public tcDadosPrestador PrestadorServico;
		public tcIdentificacaoOrgaoGerador OrgaoGerador;
		public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
		[XmlAttribute(DataType = "ID")]
		public string Id;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcValoresNfse
	{
		public decimal ValorLiquidoNfse;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcDadosPrestador
	{
		public tcIdentificacaoPrestador IdentificacaoPrestador;
		public tcEndereco Endereco;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcIdentificacaoOrgaoGerador
	{
		public int CodigoMunicipio;
		public string Uf;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class ConsultarNfseRpsResposta
	{
		/// <summary>
		/// Item holds either a tcCompNfse or a ListaMensagemRetorno, depending on which element the
		/// reply carries, so the reader has to test Item's runtime type.
		/// </summary>
		[XmlElement("CompNfse", typeof(tcCompNfse))]
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		public object Item;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class ConsultarNfseFaixaResposta
	{
		/// <summary>
		/// Item holds either a ListaMensagemRetorno or a ConsultarNfseFaixaRespostaListaNfse.
		/// </summary>
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		[XmlElement("ListaNfse", typeof(ConsultarNfseFaixaRespostaListaNfse))]
		public object Item;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class CancelarNfseEnvio
	{
		public tcPedidoCancelamento Pedido;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcPedidoCancelamento
	{
		public tcInfPedidoCancelamento InfPedidoCancelamento;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcInfPedidoCancelamento
	{
		public tcIdentificacaoNfse IdentificacaoNfse;
		/// <summary>
		/// Written only when CodigoCancelamentoSpecified is true.
		/// </summary>
		public sbyte CodigoCancelamento;
		[XmlIgnore]
		public bool CodigoCancelamentoSpecified;
		[XmlAttribute(DataType = "ID")]
		public string Id;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcIdentificacaoNfse
	{
		[XmlElement(DataType = "nonNegativeInteger")]
		public string Numero;
		public tcCpfCnpj CpfCnpj;
		public string InscricaoMunicipal;
		/// <summary>
		/// There is no flag, so it is always written, as 0 when unset.
		/// </summary>
		public int CodigoMunicipio;
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	[XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
	public class CancelarNfseResposta
	{
		/// <summary>
		/// Item holds either a ListaMensagemRetorno or a tcRetCancelamento, depending on the reply
		/// element.
		/// </summary>
		[XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
		[XmlElement("RetCancelamento", typeof(tcRetCancelamento))]
		public object Item;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcRetCancelamento
	{
		public tcCancelamentoNfse NfseCancelamento;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcCancelamentoNfse
	{
		public tcConfirmacaoCancelamento Confirmacao;
	}

	[XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
	public class tcConfirmacaoCancelamento
	{
		public tcPedidoCancelamento Pedido;
		/// <summary>
		/// A full xs:dateTime.
		/// </summary>
		public DateTime DataHora;
	}
}
