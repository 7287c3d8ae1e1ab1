// Stand-in for a MongoDB server: in-memory collections behind the wire protocol on 127.0.0.1:PORT
// (default 27017), for the commands this module sends; bson and mingo do the work.
const net = require('net');
const { BSON, Long } = require('bson');
const mingo = require('mingo');

const collections = {};
const collection = (command, name) => (collections[command.$db + '.' + command[name]] ??= []);
const hello = () => ({ ismaster: true, isWritablePrimary: true, helloOk: true, maxWireVersion: 21, ok: 1 });
const commands = {
  hello, isMaster: hello,
  insert(command) {
    collection(command, 'insert').push(...command.documents);
    return { n: command.documents.length, ok: 1 };
  },
  aggregate(command) {
    const firstBatch = mingo.aggregate(collection(command, 'aggregate'), command.pipeline);
    return { cursor: { firstBatch, id: Long.ZERO, ns: command.$db + '.' + command.aggregate }, ok: 1 };
  },
  update(command) {
    const documents = collection(command, 'update');
    let n = 0, nModified = 0;
    for (const { q, u, multi } of command.updates) {
      const update = Object.keys(u)[0].startsWith('$') ? u : [{ $replaceWith: { $literal: u } }];
      const result = (multi ? mingo.updateMany : mingo.updateOne)(documents, q, update);
      n += result.matchedCount;
      nModified += result.modifiedCount;
    }
    return { n, nModified, ok: 1 };
  },
};

function run(command) {
  const name = Object.keys(command)[0];
  try {
    return commands[name]?.(command) ?? { ok: 0, errmsg: `no such command: '${name}'`, code: 59 };
  } catch (error) {
    return { ok: 0, errmsg: error.message };
  }
}

const read = (message, at) => BSON.deserialize(message.subarray(at, at + message.readInt32LE(at)));

function answer(message) {
  if (message.readInt32LE(12) === 2004) {
    // OP_QUERY (flags, collection name, skip, count, query), answered by OP_REPLY with one document.
    const head = Buffer.alloc(20);
    head.writeInt32LE(1, 16);
    return [1, head, BSON.serialize(run(read(message, message.indexOf(0, 20) + 9)))];
  }
  // OP_MSG: flags, then the body (section kind 0) and document sequences (kind 1).
  let command, sequences = {};
  for (let at = 20, end; at < message.length; at = end) {
    end = at + 1 + message.readInt32LE(at + 1);
    if (message[at] === 0) {
      command = read(message, at + 1);
      continue;
    }
    const nameEnd = message.indexOf(0, at + 5), documents = [];
    for (let next = nameEnd + 1; next < end; next += message.readInt32LE(next)) documents.push(read(message, next));
    sequences[message.toString('utf8', at + 5, nameEnd)] = documents;
  }
  return [2013, Buffer.alloc(5), BSON.serialize(run({ ...command, ...sequences }))];
}

net.createServer(socket => {
  let received = Buffer.alloc(0);
  socket.on('data', chunk => {
    received = Buffer.concat([received, chunk]);
    for (let length; received.length >= 4 && received.length >= (length = received.readInt32LE(0));) {
      const [opCode, ...body] = answer(received.subarray(0, length));
      const header = Buffer.alloc(16);
      header.writeInt32LE(16 + body[0].length + body[1].length, 0);
      header.writeInt32LE(received.readInt32LE(4), 8);
      header.writeInt32LE(opCode, 12);
      socket.write(Buffer.concat([header, ...body]));
      received = received.subarray(length);
    }
  });
  socket.on('error', () => {});
}).listen(process.env.PORT || 27017, '127.0.0.1');
